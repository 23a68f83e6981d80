/*
 * Maps a theme name to a newly built ThemePalette, whose colour fields are each set by a call to C
 * with four integer literals. GetTheme switches on the exact name string. A matching case builds
 * and returns its palette; any other input falls to the default branch and gets that palette
 * instead, with no error. Nothing is cached or shared between calls, so a caller can change the
 * returned palette without affecting later calls. Some palettes also set IsDarkInk, and the ones
 * that leave it out keep whatever ThemePalette gives it by default.
 */
namespace GalgameDorvolin
{
    internal partial class Program
    {
        // ===== 主题色 =====
        private static ThemePalette GetTheme(string name)
        {
            // A C# switch on a string compares each label for exact, case-sensitive, ordinal
            // equality. "Crimson_Eclipse", " crimson_eclipse" with a leading space, an empty
            // string and null all match no label and reach default. Label order has no effect on
            // which case matches, because the labels are distinct constants. The compiler rejects
            // a duplicate label, so adding a theme under a name already listed fails to build
            // rather than shadowing the older one. Every branch ends in return, so no case can
            // fall through into the next.
            switch (name)
            {
                // This first case omits IsDarkInk, like the light-style blocks that follow it up
                // to berry_storybook_ink. Its result therefore depends on ThemePalette's own
                // default for that property. Across the whole switch, the first argument to C for
                // LineEdge is 0 in every case. In this block the LineMid and LineEdge calls also
                // differ in their other three numbers, so the two are not one value with a
                // different first argument.
                case "crimson_eclipse":
                    // The object initializer sets each named field once; assigning the same member
                    // twice in one initializer is a compile error. Any ThemePalette member not
                    // named here keeps the value ThemePalette gives it on construction. Because
                    // the palette is built fresh on every call, editing this block changes only
                    // palettes requested after the edit, and no object returned earlier changes.
                    return new ThemePalette
                    {
                        BaseTop    = C(250,246,236,234), BaseMid    = C(250,224,188,184), BaseBot  = C(250,184,118,126),
                        LitTop     = C(255,255,252,240), LitMid     = C(255,255,164, 82), LitBot   = C(255,232, 42, 68),
                        PeakColor  = C(255,255,248,214), StrokeColor  = C(255, 16,  6, 12),
                        OuterStickerColor = C(220,255, 76, 52), DropPlateColor = C(210,178, 16, 38),
                        KeywordColor= C(255,255, 92, 48),
                        BloomWide  = C(205,255, 48, 68), BloomTight = C(195,255,152, 44),
                        LineMid    = C(240,255, 72, 62), LineEdge   = C(  0,255,132, 32),
                        StarFill   = C(255,255,236,186),
                        ParticleA  = C(255,255,128, 38), ParticleB  = C(250,255, 46, 72),
                        RibbonRgb  = C(255, 22,  6, 14),
                        PrismCyan  = C(220,255,178, 52), PrismMagenta = C(230,240, 24, 58),
                    };
                // The StrokeColor and RibbonRgb calls here are written as separate literals with
                // nearly the same numbers: 8,14,38 against 8,14,36 after the shared first
                // argument. They are independent values, so changing one leaves the other as it
                // is. If the two are meant to stay close, both must be edited together.
                case "astral_starsea":
                    return new ThemePalette
                    {
                        BaseTop    = C(248,232,244,255), BaseMid    = C(248,182,218,255), BaseBot  = C(248,124,174,248),
                        LitTop     = C(255,255,255,255), LitMid     = C(255,156,238,255), LitBot   = C(255, 84,152,255),
                        PeakColor  = C(255,244,252,255), StrokeColor  = C(255,  8, 14, 38),
                        OuterStickerColor = C(215, 96,224,255), DropPlateColor = C(200, 62,118,255),
                        KeywordColor= C(255,108,236,255),
                        BloomWide  = C(205, 52,188,255), BloomTight = C(195,168,228,255),
                        LineMid    = C(235,128,226,255), LineEdge   = C(  0, 74,146,255),
                        StarFill   = C(255,238,252,255),
                        ParticleA  = C(252,116,232,255), ParticleB  = C(248,226,204,255),
                        RibbonRgb  = C(255,  8, 14, 36),
                        PrismCyan  = C(230, 64,242,255), PrismMagenta = C(225,168,112,255),
                    };
                // "solar_amber" matches only this exact string. The later cases
                // "ama1plus_sunset_amber" and "silverio_eclipse_amber" are unrelated entries, and
                // none of them falls back to this one. Here StrokeColor and RibbonRgb again differ
                // only slightly, 28,10,4 against 26,10,4, and are separate literals that must be
                // edited one by one.
                case "solar_amber":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,255,250,232), BaseMid    = C(252,255,224,152), BaseBot  = C(252,244,166, 76),
                        LitTop     = C(255,255,255,246), LitMid     = C(255,255,214, 86), LitBot   = C(255,255,118, 28),
                        PeakColor  = C(255,255,254,228), StrokeColor  = C(255, 28, 10,  4),
                        OuterStickerColor = C(225,255,178, 52), DropPlateColor = C(210,196, 68, 12),
                        KeywordColor= C(255,255,212, 48),
                        BloomWide  = C(205,255,136, 22), BloomTight = C(195,255,224,112),
                        LineMid    = C(240,255,188, 64), LineEdge   = C(  0,255,118, 24),
                        StarFill   = C(255,255,250,212),
                        ParticleA  = C(255,255,206, 72), ParticleB  = C(252,255,108, 28),
                        RibbonRgb  = C(255, 26, 10,  4),
                        PrismCyan  = C(225,255,226,108), PrismMagenta = C(225,255, 84, 34),
                    };
                // This block omits IsDarkInk, like its neighbours. Its StrokeColor (255,34,16,78)
                // and RibbonRgb (255,32,16,72) are close but not equal. Changing the palette means
                // touching each field's own call, because no field here is derived from another.
                case "royal_lavender":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,252,246,255), BaseMid    = C(252,224,198,255), BaseBot  = C(252,186,146,250),
                        LitTop     = C(255,255,254,244), LitMid     = C(255,236,192,255), LitBot   = C(255,194,118,248),
                        PeakColor  = C(255,255,248,224), StrokeColor  = C(255, 34, 16, 78),
                        OuterStickerColor = C(240,252,244,255), DropPlateColor = C(225,168, 92,236),
                        KeywordColor= C(255,255,214, 96),
                        BloomWide  = C(195,188,116,255), BloomTight = C(185,255,226,152),
                        LineMid    = C(238,228,182,255), LineEdge   = C(  0,174,112,248),
                        StarFill   = C(255,255,248,210),
                        ParticleA  = C(252,224,166,255), ParticleB  = C(252,255,232,146),
                        RibbonRgb  = C(255, 32, 16, 72),
                        PrismCyan  = C(215,142,228,255), PrismMagenta = C(220,234,118,255),
                    };
                // A request for "phantom_violet" gets this block. "silverio_phantom_violet"
                // further down is a different label with its own numbers, and it also sets
                // IsDarkInk = false explicitly, where this block omits the property. The two can
                // behave differently only if ThemePalette's default for IsDarkInk is not false.
                case "phantom_violet":
                    return new ThemePalette
                    {
                        BaseTop    = C(250,246,240,255), BaseMid    = C(250,212,182,252), BaseBot  = C(250,162,116,232),
                        LitTop     = C(255,255,250,255), LitMid     = C(255,224,148,255), LitBot   = C(255,168, 58,242),
                        PeakColor  = C(255,252,236,255), StrokeColor  = C(255, 18,  6, 36),
                        OuterStickerColor = C(220,212, 92,255), DropPlateColor = C(210,124, 24,196),
                        KeywordColor= C(255,238, 96,255),
                        BloomWide  = C(210,168, 58,245), BloomTight = C(195,234,152,255),
                        LineMid    = C(238,204,118,255), LineEdge   = C(  0,142, 46,228),
                        StarFill   = C(255,250,232,255),
                        ParticleA  = C(252,216,118,255), ParticleB  = C(250,255, 96,192),
                        RibbonRgb  = C(255, 16,  6, 32),
                        PrismCyan  = C(225,148,218,255), PrismMagenta = C(230,236, 64,218),
                    };
                // The first palette in the switch to set IsDarkInk = true. LineEdge repeats
                // LineMid's last three numbers, 212,54,118, and differs only in the leading 0
                // against 225. Many later IsDarkInk blocks follow the same pairing. Both calls are
                // separate literals, so changing the shared three numbers means editing both.
                case "berry_storybook_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop   = C(255,138, 26, 78), BaseMid   = C(255, 98, 18, 58), BaseBot = C(255,172, 36, 98),
                        LitTop    = C(255,118, 16, 66), LitMid    = C(255,188, 32,102), LitBot  = C(255,224, 58,124),
                        PeakColor = C(255,255,102,158), StrokeColor = C(245,255,250,252),
                        OuterStickerColor = C(230,255,242,248), DropPlateColor = C(185,255,146,194),
                        KeywordColor= C(255,218, 26, 92), BloomWide = C(145,255,134,188), BloomTight = C(130,255,246,250),
                        LineMid   = C(225,212, 54,118), LineEdge  = C(  0,212, 54,118), StarFill    = C(245,255,232,242),
                        ParticleA = C(252,255,128,184), ParticleB = C(248,255,214,128), RibbonRgb   = C(255,255,248,252),
                        PrismCyan = C(200, 96,198,238), PrismMagenta = C(210,232, 56,132),
                    };
                // Sets IsDarkInk = true. StrokeColor and OuterStickerColor receive the identical
                // call C(255,255,255,255). Unlike berry_storybook_ink, LineEdge does not repeat
                // LineMid's last three numbers: 42,186,255 against 224,42,134. So the LineMid and
                // LineEdge pairing seen elsewhere is not a rule the code enforces.
                case "pop_soda_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop   = C(255, 42, 24,116), BaseMid   = C(255, 68, 20,128), BaseBot = C(255,196, 26,118),
                        LitTop    = C(255, 24, 18, 96), LitMid    = C(255,216, 24,126), LitBot  = C(255,248, 86, 42),
                        PeakColor = C(255,255, 62,148), StrokeColor = C(255,255,255,255),
                        OuterStickerColor = C(255,255,255,255), DropPlateColor = C(235,255, 68,162),
                        KeywordColor= C(255,236, 26,112), BloomWide = C(155,255, 84,178), BloomTight = C(140, 62,214,255),
                        LineMid   = C(235,224, 42,134), LineEdge  = C(  0, 42,186,255), StarFill    = C(255,255,212, 46),
                        ParticleA = C(255,255, 68,162), ParticleB = C(255,  0,198,242), RibbonRgb   = C(255,255,252,255),
                        PrismCyan = C(225,  0,214,248), PrismMagenta = C(225,242, 26,138),
                    };
                // Sets IsDarkInk = true. LineEdge again repeats LineMid's last three numbers,
                // 142,46,112, with 0 in place of 228. StrokeColor (242,255,250,254) and RibbonRgb
                // (255,255,252,254) are different literals, so they are not kept in step.
                case "nocturnal_plum":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop   = C(255, 58, 26, 78), BaseMid   = C(255, 42, 18, 62), BaseBot = C(255,114, 34, 86),
                        LitTop    = C(255, 36, 14, 52), LitMid    = C(255,128, 28, 86), LitBot  = C(255,186, 42, 98),
                        PeakColor = C(255,228, 84,142), StrokeColor = C(242,255,250,254),
                        OuterStickerColor = C(205,232,182,226), DropPlateColor = C(170,148, 48,118),
                        KeywordColor= C(255,196, 32, 86), BloomWide = C(140,186, 98,178), BloomTight = C(125,255,246,252),
                        LineMid   = C(228,142, 46,112), LineEdge  = C(  0,142, 46,112), StarFill    = C(245,255,248,252),
                        ParticleA = C(248,255,250,254), ParticleB = C(236,212,146,206), RibbonRgb   = C(255,255,252,254),
                        PrismCyan = C(195,128,152,236), PrismMagenta = C(205,202, 54,126),
                    };
                // Sets IsDarkInk = true. The last three numbers 196,36,30 appear in LineMid,
                // LineEdge and ParticleB, each as its own call. Nothing links them, so a change
                // meant for all three must be made in each call. BloomWide and BloomTight start
                // with 52 and 48, far lower first arguments than in most other blocks.
                case "wafu_vermilion_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop   = C(255, 34, 28, 30), BaseMid   = C(255, 22, 18, 20), BaseBot = C(255, 52, 32, 34),
                        LitTop    = C(255, 22, 16, 18), LitMid    = C(255, 42, 24, 26), LitBot  = C(255,168, 28, 26),
                        PeakColor = C(255,204, 38, 30), StrokeColor = C(236,250,244,232),
                        OuterStickerColor = C(215,218,174, 78), DropPlateColor = C(170,196, 36, 28),
                        KeywordColor= C(255,196, 32, 26), BloomWide = C( 52, 68, 48, 44), BloomTight = C( 48,224,182, 92),
                        LineMid   = C(225,196, 36, 30), LineEdge  = C(  0,196, 36, 30), StarFill    = C(245,228,178, 72),
                        ParticleA = C(235, 32, 26, 28), ParticleB = C(240,196, 36, 30), RibbonRgb   = C(255,248,242,230),
                        PrismCyan = C(180,212,168, 64), PrismMagenta = C(190,196, 34, 28),
                    };
                // This block shares the "wafu_" prefix with wafu_vermilion_ink but omits
                // IsDarkInk, while that case sets it to true. Prefixes play no part in matching,
                // and palettes with a common prefix share no values or flags unless each block
                // writes them out.
                case "wafu_gold_indigo":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,246,244,234), BaseMid    = C(252,196,212,244), BaseBot = C(252,112,146,212),
                        LitTop     = C(255,255,250,224), LitMid     = C(255,244,202,102), LitBot  = C(255,212,142, 38),
                        PeakColor  = C(255,255,248,212), StrokeColor  = C(255, 14, 18, 42),
                        OuterStickerColor = C(225,242,196, 86), DropPlateColor = C(210,184,128, 32),
                        KeywordColor= C(255,248,198, 72), BloomWide = C(195,232,168, 52), BloomTight = C(180, 82,128,224),
                        LineMid    = C(238,236,186, 78), LineEdge  = C(  0,212,156, 42), StarFill   = C(255,255,240,176),
                        ParticleA  = C(252,246,198, 76), ParticleB = C(248,226, 62, 48), RibbonRgb  = C(255, 14, 18, 40),
                        PrismCyan  = C(205,102,168,242), PrismMagenta = C(215,244,184, 62),
                    };
                // Sets IsDarkInk = true, with LineEdge repeating LineMid's 152,86,44.
                // "sepia_vintage_ink", "kgs_sepia_film" and "kgsed_sepia_album_ink" are three
                // separate labels. The kgs_ one sets IsDarkInk = false, so a caller switching
                // between these names also switches the flag.
                case "sepia_vintage_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop   = C(255, 68, 42, 28), BaseMid   = C(255, 52, 30, 18), BaseBot = C(255,126, 62, 36),
                        LitTop    = C(255, 48, 26, 14), LitMid    = C(255,142, 68, 34), LitBot  = C(255,184, 96, 44),
                        PeakColor = C(255,218,134, 66), StrokeColor = C(232,248,238,218),
                        OuterStickerColor = C(190,226,196,146), DropPlateColor = C(160,146, 82, 42),
                        KeywordColor= C(255,176, 68, 32), BloomWide = C(120,212,148, 76), BloomTight = C(110,246,232,204),
                        LineMid   = C(210,152, 86, 44), LineEdge  = C(  0,152, 86, 44), StarFill    = C(235,236,204,142),
                        ParticleA = C(220,214,168, 96), ParticleB = C(200,142, 74, 38), RibbonRgb   = C(255,246,236,214),
                        PrismCyan = C(170,212,162, 92), PrismMagenta = C(170,146, 68, 36),
                    };
                // "cyber_emerald_hud" and the later "cyber_pop" share only a prefix; each is
                // matched in full and built independently. This block omits IsDarkInk. Its
                // StrokeColor (255,4,24,20) and RibbonRgb (255,4,24,18) differ only in the last
                // number.
                case "cyber_emerald_hud":
                    return new ThemePalette
                    {
                        BaseTop    = C(250,226,255,244), BaseMid    = C(250,124,246,206), BaseBot = C(250, 34,212,158),
                        LitTop     = C(255,250,255,252), LitMid     = C(255, 88,255,212), LitBot  = C(255,  0,224,142),
                        PeakColor  = C(255,232,255,246), StrokeColor  = C(255,  4, 24, 20),
                        OuterStickerColor = C(220, 32,246,188), DropPlateColor = C(210,  0,178,126),
                        KeywordColor= C(255,255,216, 48),
                        BloomWide  = C(205,  0,232,156), BloomTight = C(195,132,255,228),
                        LineMid    = C(240, 48,246,188), LineEdge   = C(  0,  0,186,134),
                        StarFill   = C(255,218,255,240),
                        ParticleA  = C(255, 42,255,182), ParticleB  = C(245,178,255,232),
                        RibbonRgb  = C(255,  4, 24, 18),
                        PrismCyan  = C(230,  0,255,204), PrismMagenta = C(215,255,198, 42),
                    };
                // LitTop, PeakColor and StarFill all receive C(255,255,255,255), as three separate
                // calls. To alter one of them, edit only that field; the others keep their value.
                // The block omits IsDarkInk.
                case "chrome_mercury":
                    return new ThemePalette
                    {
                        BaseTop    = C(255,252,254,255), BaseMid    = C(255,182,194,212), BaseBot = C(255,118,132,158),
                        LitTop     = C(255,255,255,255), LitMid     = C(255,228,238,252), LitBot  = C(255,142,168,206),
                        PeakColor  = C(255,255,255,255), StrokeColor  = C(255, 12, 16, 26),
                        OuterStickerColor = C(235,218,232,248), DropPlateColor = C(205, 92,114,148),
                        KeywordColor= C(255,136,226,255),
                        BloomWide  = C(190,156,196,242), BloomTight = C(195,236,244,255),
                        LineMid    = C(240,212,226,244), LineEdge   = C(  0,126,148,182),
                        StarFill   = C(255,255,255,255),
                        ParticleA  = C(252,228,238,252), ParticleB  = C(248,126,212,255),
                        RibbonRgb  = C(255, 14, 18, 28),
                        PrismCyan  = C(225,118,232,255), PrismMagenta = C(215,218,148,255),
                    };
                // StrokeColor (255,20,6,14) and RibbonRgb (255,22,6,14) differ in one number. This
                // block omits IsDarkInk. It is reached only by the exact string
                // "gothic_blood_gold"; names such as "gothic" or "blood_gold" go to default.
                case "gothic_blood_gold":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,248,238,222), BaseMid    = C(252,218,174,108), BaseBot = C(252,156, 36, 56),
                        LitTop     = C(255,255,248,226), LitMid     = C(255,242,192, 92), LitBot  = C(255,198, 24, 52),
                        PeakColor  = C(255,255,244,198), StrokeColor  = C(255, 20,  6, 14),
                        OuterStickerColor = C(228,218,172, 82), DropPlateColor = C(210,132, 14, 34),
                        KeywordColor= C(255,242,194, 76),
                        BloomWide  = C(195,188, 24, 54), BloomTight = C(190,238,184, 78),
                        LineMid    = C(240,222,174, 82), LineEdge   = C(  0,176, 32, 56),
                        StarFill   = C(255,255,236,176),
                        ParticleA  = C(250,204, 28, 56), ParticleB  = C(248,238,192, 96),
                        RibbonRgb  = C(255, 22,  6, 14),
                        PrismCyan  = C(210,238,196, 98), PrismMagenta = C(220,198, 22, 58),
                    };
                // PeakColor and StarFill are given the identical call C(255,236,255,248). LineEdge
                // does not repeat LineMid's last three numbers here: 164,98,248 against
                // 104,248,212. The block omits IsDarkInk.
                case "aurora_borealis":
                    return new ThemePalette
                    {
                        BaseTop    = C(250,242,255,252), BaseMid    = C(250,142,248,222), BaseBot = C(250,152,128,248),
                        LitTop     = C(255,252,255,254), LitMid     = C(255, 92,252,212), LitBot  = C(255,172, 98,255),
                        PeakColor  = C(255,236,255,248), StrokeColor  = C(255, 10, 16, 44),
                        OuterStickerColor = C(220, 96,248,206), DropPlateColor = C(205,128, 72,232),
                        KeywordColor= C(255, 86,252,204),
                        BloomWide  = C(205, 64,238,192), BloomTight = C(195,172,104,255),
                        LineMid    = C(238,104,248,212), LineEdge   = C(  0,164, 98,248),
                        StarFill   = C(255,236,255,248),
                        ParticleA  = C(252, 86,252,208), ParticleB  = C(248,188,128,255),
                        RibbonRgb  = C(255, 10, 16, 42),
                        PrismCyan  = C(225, 64,248,206), PrismMagenta = C(225,184, 98,255),
                    };
                // PeakColor and StarFill share C(255,252,255,255), and LitTop is
                // C(255,255,255,255). "frost_glacier" is a separate label from
                // "ama1pe_frost_glacier", which has different numbers and sets IsDarkInk = false
                // explicitly. "frosted_ice_mint" is also a separate label.
                case "frost_glacier":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,254,255,255), BaseMid    = C(252,204,238,255), BaseBot = C(252,134,204,248),
                        LitTop     = C(255,255,255,255), LitMid     = C(255,178,244,255), LitBot  = C(255, 76,188,246),
                        PeakColor  = C(255,252,255,255), StrokeColor  = C(255, 10, 28, 56),
                        OuterStickerColor = C(235,224,248,255), DropPlateColor = C(205, 76,178,236),
                        KeywordColor= C(255,146,242,255),
                        BloomWide  = C(200,118,226,255), BloomTight = C(195,228,248,255),
                        LineMid    = C(240,188,242,255), LineEdge   = C(  0, 96,198,248),
                        StarFill   = C(255,252,255,255),
                        ParticleA  = C(252,236,252,255), ParticleB  = C(248,136,228,255),
                        RibbonRgb  = C(255, 10, 26, 52),
                        PrismCyan  = C(225,128,244,255), PrismMagenta = C(210,196,212,255),
                    };
                // StrokeColor and RibbonRgb are the identical call C(255,24,12,4). They are still
                // separate literals, so keeping them equal means editing both. The block omits
                // IsDarkInk.
                case "brass_steampunk":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,250,240,218), BaseMid    = C(252,224,178, 96), BaseBot = C(252,168,102, 42),
                        LitTop     = C(255,255,248,224), LitMid     = C(255,244,198, 92), LitBot  = C(255,204,118, 36),
                        PeakColor  = C(255,255,244,198), StrokeColor  = C(255, 24, 12,  4),
                        OuterStickerColor = C(230,232,184, 88), DropPlateColor = C(205,148, 76, 24),
                        KeywordColor= C(255,255,206, 72),
                        BloomWide  = C(190,212,134, 42), BloomTight = C(185,246,204,106),
                        LineMid    = C(238,224,174, 82), LineEdge   = C(  0,178,114, 42),
                        StarFill   = C(255,255,238,182),
                        ParticleA  = C(250,238,188, 86), ParticleB  = C(245,212,124, 44),
                        RibbonRgb  = C(255, 24, 12,  4),
                        PrismCyan  = C(205,242,204,112), PrismMagenta = C(210,196, 98, 36),
                    };
                // "blueprint_cyan" and "hhg_blueprint_cobalt" are distinct labels with unrelated
                // numbers. Here LitTop is C(255,255,255,255), and PeakColor and StarFill are close
                // but not equal. The block omits IsDarkInk.
                case "blueprint_cyan":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,236,248,255), BaseMid    = C(252,162,220,255), BaseBot = C(252, 74,172,248),
                        LitTop     = C(255,255,255,255), LitMid     = C(255,138,228,255), LitBot  = C(255, 56,162,255),
                        PeakColor  = C(255,255,212,112), StrokeColor  = C(255,  6, 22, 48),
                        OuterStickerColor = C(225,118,218,255), DropPlateColor = C(205, 36,118,224),
                        KeywordColor= C(255,255,182, 46),
                        BloomWide  = C(195, 52,176,255), BloomTight = C(185,255,186, 62),
                        LineMid    = C(238,126,218,255), LineEdge   = C(  0, 48,134,232),
                        StarFill   = C(255,255,206, 92),
                        ParticleA  = C(250,112,222,255), ParticleB  = C(248,255,184, 54),
                        RibbonRgb  = C(255,  6, 22, 46),
                        PrismCyan  = C(220, 72,228,255), PrismMagenta = C(215,255,168, 42),
                    };
                // StrokeColor and RibbonRgb are the identical call C(255,8,6,8). LineEdge repeats
                // LineMid's last three numbers, 238,32,38. KeywordColor (242,32,38) and
                // OuterStickerColor (236,32,38) use nearby but different triples, so none of these
                // four fields moves with another. The block omits IsDarkInk.
                case "eva_crimson_mono":
                    return new ThemePalette
                    {
                        BaseTop    = C(255,255,254,252), BaseMid    = C(255,242,240,238), BaseBot = C(255,214,208,206),
                        LitTop     = C(255,255,255,255), LitMid     = C(255,255,234,234), LitBot  = C(255,244, 42, 46),
                        PeakColor  = C(255,255, 48, 42), StrokeColor  = C(255,  8,  6,  8),
                        OuterStickerColor = C(235,236, 32, 38), DropPlateColor = C(215,196, 18, 24),
                        KeywordColor= C(255,242, 32, 38),
                        BloomWide  = C(185,232, 24, 34), BloomTight = C(165,255,248,246),
                        LineMid    = C(245,238, 32, 38), LineEdge   = C(  0,238, 32, 38),
                        StarFill   = C(255,255,248,244),
                        ParticleA  = C(250,242, 34, 38), ParticleB  = C(245,255,255,255),
                        RibbonRgb  = C(255,  8,  6,  8),
                        PrismCyan  = C(220,255,255,255), PrismMagenta = C(230,242, 26, 34),
                    };
                // This block omits IsDarkInk, and LineEdge's last three numbers, 132,212,92,
                // differ from LineMid's, 212,248,124. Its StrokeColor (255,10,24,28) and RibbonRgb
                // (255,10,24,26) differ only in the final number.
                case "firefly_summer":
                    return new ThemePalette
                    {
                        BaseTop    = C(250,246,255,242), BaseMid    = C(250,206,242,188), BaseBot = C(250,144,212,138),
                        LitTop     = C(255,255,255,236), LitMid     = C(255,224,255,136), LitBot  = C(255,168,236, 78),
                        PeakColor  = C(255,248,255,202), StrokeColor  = C(255, 10, 24, 28),
                        OuterStickerColor = C(215,216,255,132), DropPlateColor = C(190, 96,178, 86),
                        KeywordColor= C(255,232,255, 98),
                        BloomWide  = C(195,188,246, 86), BloomTight = C(185,236,255,164),
                        LineMid    = C(235,212,248,124), LineEdge   = C(  0,132,212, 92),
                        StarFill   = C(255,246,255,186),
                        ParticleA  = C(252,226,255,112), ParticleB  = C(245,164,246,178),
                        RibbonRgb  = C(255, 10, 24, 26),
                        PrismCyan  = C(200,132,242,204), PrismMagenta = C(205,236,248,102),
                    };
                // Sets IsDarkInk = true, and LineEdge repeats LineMid's 194,78,68. BloomWide and
                // BloomTight start with 78 and 68, lower than in the light-style blocks above.
                // StrokeColor, OuterStickerColor and RibbonRgb are three different literals.
                case "papercut_cream_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop   = C(255, 92, 46, 52), BaseMid   = C(255, 72, 34, 42), BaseBot = C(255,146, 54, 62),
                        LitTop    = C(255, 76, 32, 38), LitMid    = C(255,178, 56, 62), LitBot  = C(255,216, 88, 66),
                        PeakColor = C(255,236,116, 76), StrokeColor = C(250,255,250,240),
                        OuterStickerColor = C(245,255,248,234), DropPlateColor = C(145,128, 96, 84),
                        KeywordColor= C(255,212, 64, 58), BloomWide = C( 78,184,136,112), BloomTight = C( 68,255,246,232),
                        LineMid   = C(220,194, 78, 68), LineEdge  = C(  0,194, 78, 68), StarFill    = C(245,255,246,228),
                        ParticleA = C(242,224, 96, 82), ParticleB = C(238,246,198,122), RibbonRgb   = C(255,252,246,234),
                        PrismCyan = C(175,112,186,196), PrismMagenta = C(185,218, 86, 78),
                    };
                // Sets IsDarkInk = true. Unlike most IsDarkInk blocks, LineEdge (0,28,152,168)
                // does not repeat LineMid (225,236,64,78). So code that reads these two fields
                // cannot assume the pairing holds for every dark-ink palette. ParticleB and
                // PrismCyan use different triples as well.
                case "risograph_coral_teal":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop   = C(255, 24, 92,118), BaseMid   = C(255, 18, 72, 98), BaseBot = C(255,218, 54, 72),
                        LitTop    = C(255, 16, 78,108), LitMid    = C(255,232, 58, 76), LitBot  = C(255,248, 86, 62),
                        PeakColor = C(255,255, 92, 82), StrokeColor = C(248,255,252,245),
                        OuterStickerColor = C(235, 36,178,188), DropPlateColor = C(185,246, 82, 92),
                        KeywordColor= C(255,238, 48, 68), BloomWide = C( 95,246, 86, 98), BloomTight = C( 80, 38,178,192),
                        LineMid   = C(225,236, 64, 78), LineEdge  = C(  0, 28,152,168), StarFill    = C(245,242, 74, 86),
                        ParticleA = C(245,242, 68, 84), ParticleB = C(240, 28,166,178), RibbonRgb   = C(255,254,248,238),
                        PrismCyan = C(215, 22,176,192), PrismMagenta = C(225,246, 62, 82),
                    };
                // This block omits IsDarkInk. BloomTight (190,62,236,255) and ParticleB
                // (252,64,242,255) are close but separate. LineEdge (0,246,72,172) does not repeat
                // LineMid's last three numbers.
                case "vhs_citypop_neon":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,255,244,250), BaseMid    = C(252,255,196,228), BaseBot = C(252,152,234,255),
                        LitTop     = C(255,255,250,224), LitMid     = C(255,255,128,198), LitBot  = C(255, 72,238,255),
                        PeakColor  = C(255,255,246,206), StrokeColor  = C(255, 28, 10, 58),
                        OuterStickerColor = C(225, 76,244,255), DropPlateColor = C(215,232, 42,154),
                        KeywordColor= C(255,255, 96,186),
                        BloomWide  = C(200,242, 64,178), BloomTight = C(190, 62,236,255),
                        LineMid    = C(238, 92,236,255), LineEdge   = C(  0,246, 72,172),
                        StarFill   = C(255,255,242,186),
                        ParticleA  = C(252,255, 98,192), ParticleB  = C(252, 64,242,255),
                        RibbonRgb  = C(255, 24, 10, 52),
                        PrismCyan  = C(235, 36,246,255), PrismMagenta = C(235,255, 42,168),
                    };
                // Sets IsDarkInk = true. LineEdge (0,196,142,64) differs from LineMid
                // (225,166,38,52) in all of the last three numbers. BloomWide and BloomTight begin
                // with 95 and 85.
                case "wax_burgundy_parchment":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop   = C(255,104, 24, 38), BaseMid   = C(255, 78, 16, 28), BaseBot = C(255,146, 36, 48),
                        LitTop    = C(255, 84, 16, 28), LitMid    = C(255,168, 34, 46), LitBot  = C(255,198,128, 52),
                        PeakColor = C(255,224,168, 78), StrokeColor = C(248,254,248,236),
                        OuterStickerColor = C(235,212,166, 86), DropPlateColor = C(175,134, 28, 42),
                        KeywordColor= C(255,182, 24, 42), BloomWide = C( 95,186, 52, 66), BloomTight = C( 85,226,178, 96),
                        LineMid   = C(225,166, 38, 52), LineEdge  = C(  0,196,142, 64), StarFill    = C(245,236,192,108),
                        ParticleA = C(240,192, 42, 58), ParticleB = C(235,226,178, 88), RibbonRgb   = C(255,252,244,228),
                        PrismCyan = C(170,212,168, 92), PrismMagenta = C(190,176, 32, 48),
                    };
                // This block omits IsDarkInk. Its StrokeColor (255,28,16,10) and RibbonRgb
                // (255,26,15,10) are close, independent literals.
                case "celluloid_amber_film":
                    return new ThemePalette
                    {
                        BaseTop    = C(252,255,250,238), BaseMid    = C(252,246,218,172), BaseBot = C(252,222,164,102),
                        LitTop     = C(255,255,252,242), LitMid     = C(255,255,206,118), LitBot  = C(255,242,126, 54),
                        PeakColor  = C(255,255,246,216), StrokeColor  = C(255, 28, 16, 10),
                        OuterStickerColor = C(220,252,186, 98), DropPlateColor = C(195,182, 82, 28),
                        KeywordColor= C(255,255,182, 72),
                        BloomWide  = C(195,248,134, 48), BloomTight = C(185,255,222,136),
                        LineMid    = C(235,244,184, 96), LineEdge   = C(  0,236,124, 48),
                        StarFill   = C(255,255,242,204),
                        ParticleA  = C(248,255,194, 98), ParticleB  = C(242,242,114, 52),
                        RibbonRgb  = C(255, 26, 15, 10),
                        PrismCyan  = C(210,252,214,138), PrismMagenta = C(215,242, 98, 48),
                    };
                // LitTop is C(255,255,255,255). This block omits IsDarkInk. "frosted_ice_mint"
                // does not match "frost_glacier", "mint_aqua" or "panical_lime_mint"; each name is
                // its own label.
                case "frosted_ice_mint":
                    return new ThemePalette
                    {
                        BaseTop    = C(250,248,255,254), BaseMid    = C(250,214,244,242), BaseBot = C(250,166,224,232),
                        LitTop     = C(255,255,255,255), LitMid     = C(255,196,250,244), LitBot  = C(255,118,218,234),
                        PeakColor  = C(255,246,255,255), StrokeColor  = C(255, 24, 46, 62),
                        OuterStickerColor = C(230,232,252,252), DropPlateColor = C(190, 96,186,206),
                        KeywordColor= C(255,114,238,224),
                        BloomWide  = C(185,128,236,228), BloomTight = C(180,236,252,255),
                        LineMid    = C(232,194,244,242), LineEdge   = C(  0,112,206,224),
                        StarFill   = C(255,244,255,255),
                        ParticleA  = C(248,178,246,242), ParticleB  = C(245,232,248,255),
                        RibbonRgb  = C(255, 20, 42, 58),
                        PrismCyan  = C(215, 98,242,236), PrismMagenta = C(200,188,216,255),
                    };
                // Sets IsDarkInk = true, even though the label contains "light". The flag is set
                // explicitly in the block and not derived from the name. RibbonRgb is
                // C(255,255,255,255), and LineEdge repeats LineMid's 188,24,42. The existing
                // comment's reasoning concerns the BaseTop to BaseBot values that follow it.
                case "obsidian_light":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        // 黑端用"深岩红"而非纯黑: 白笔画压深岩红照样清楚, 又不显脏
                        BaseTop   = C(255, 34, 22, 30), BaseMid   = C(255, 22, 12, 18), BaseBot = C(255, 92, 14, 28),
                        LitTop    = C(255, 18, 10, 16), LitMid    = C(255,118, 12, 28), LitBot  = C(255,198, 24, 42),
                        PeakColor = C(255,235, 42, 58), StrokeColor = C(220,255,248,246),
                        OuterStickerColor = C(180,255,255,255), DropPlateColor = C(160,190, 20, 40),
                        KeywordColor= C(255,212, 22, 42), BloomWide = C(145,210, 32, 52), BloomTight = C(110, 40, 12, 24),
                        LineMid   = C(220,188, 24, 42), LineEdge  = C(  0,188, 24, 42), StarFill    = C(245,196, 24, 42),
                        ParticleA = C(240,196, 22, 42), ParticleB = C(220, 36, 20, 28), RibbonRgb   = C(255,255,255,255),
                        PrismCyan = C(190,220, 42, 52), PrismMagenta = C(190, 36, 18, 28),
                    };
                // "sakura_magic" and the later "airy_sakura_rose" are separate labels. This block
                // omits IsDarkInk; the airy one sets it to false. StrokeColor (250,128,34,82) and
                // RibbonRgb (255,116,36,78) are different literals.
                case "sakura_magic":
                    return new ThemePalette
                    {
                        BaseTop    = C(250,255,252,254), BaseMid    = C(250,255,232,244), BaseBot = C(250,255,198,224),
                        LitTop     = C(255,255,254,246), LitMid     = C(255,255,192,222), LitBot  = C(255,255,118,174),
                        PeakColor  = C(255,255,252,234), StrokeColor  = C(250,128, 34, 82),
                        OuterStickerColor = C(235,255,248,252), DropPlateColor = C(220,255,166,206),
                        KeywordColor= C(255,255,102,164),
                        BloomWide  = C(195,255,146,196), BloomTight = C(175,255,232,164),
                        LineMid    = C(235,255,196,224), LineEdge   = C(  0,255,152,198),
                        StarFill   = C(255,255,248,220),
                        ParticleA  = C(252,255,162,206), ParticleB  = C(248,255,240,174),
                        RibbonRgb  = C(255,116, 36, 78),
                        PrismCyan  = C(200,118,232,255), PrismMagenta = C(200,255,110,184),
                    };
                // This block omits IsDarkInk. StrokeColor (252,16,76,104) and RibbonRgb
                // (255,14,62,88) are independent. LineEdge's last three numbers, 88,224,236, do
                // not repeat LineMid's.
                case "mint_aqua":
                    return new ThemePalette
                    {
                        BaseTop    = C(250,244,255,254), BaseMid    = C(250,204,248,242), BaseBot = C(250,148,232,228),
                        LitTop     = C(255,255,255,252), LitMid     = C(255,178,246,255), LitBot  = C(255, 72,196,236),
                        PeakColor  = C(255,255,255,244), StrokeColor  = C(252, 16, 76,104),
                        OuterStickerColor = C(235,244,255,255), DropPlateColor = C(225, 76,218,228),
                        KeywordColor= C(255, 62,212,236),
                        BloomWide  = C(195, 92,236,232), BloomTight = C(180,196,252,255),
                        LineMid    = C(230,162,242,246), LineEdge   = C(  0, 88,224,236),
                        StarFill   = C(255,242,255,255),
                        ParticleA  = C(250,134,242,244), ParticleB  = C(248,255,246,196),
                        RibbonRgb  = C(255, 14, 62, 88),
                        PrismCyan  = C(210, 48,242,255), PrismMagenta = C(200,255,132,212),
                    };
                // BaseTop and OuterStickerColor are both C(255,255,255,255), as separate calls.
                // This block omits IsDarkInk. LineEdge (0,255,96,188) shares no triple with
                // LineMid (240,255,224,96).
                case "star_candy":
                    return new ThemePalette
                    {
                        BaseTop    = C(255,255,255,255), BaseMid    = C(255,218,246,255), BaseBot = C(255,128,222,255),
                        LitTop     = C(255,255,252,206), LitMid     = C(255,255,212, 68), LitBot  = C(255,255, 86,168),
                        PeakColor  = C(255,255,255,232), StrokeColor  = C(255, 42, 14, 92),
                        OuterStickerColor = C(255,255,255,255), DropPlateColor = C(245,255, 42,146),
                        KeywordColor= C(255,255,228, 42),
                        BloomWide  = C(205,255, 92,192), BloomTight = C(190, 62,230,255),
                        LineMid    = C(240,255,224, 96), LineEdge   = C(  0,255, 96,188),
                        StarFill   = C(255,255,246,152),
                        ParticleA  = C(255,255,234, 72), ParticleB  = C(255,255, 88,194),
                        RibbonRgb  = C(255, 38, 14, 86),
                        PrismCyan  = C(230,  0,244,255), PrismMagenta = C(230,255, 26,154),
                    };
                // BaseTop, LitTop and OuterStickerColor are all C(255,255,255,255). LineEdge
                // repeats the last three numbers of BloomTight, 255,84,186, not those of LineMid,
                // which shows the LineEdge triple is chosen per block. The block omits IsDarkInk.
                case "cyber_pop":
                    return new ThemePalette
                    {
                        BaseTop    = C(255,255,255,255), BaseMid    = C(255,255,228,246), BaseBot = C(255,255,148,212),
                        LitTop     = C(255,255,255,255), LitMid     = C(255,118,242,255), LitBot  = C(255, 76,148,255),
                        PeakColor  = C(255,255,255,245), StrokeColor  = C(255, 24, 16, 74),
                        OuterStickerColor = C(255,255,255,255), DropPlateColor = C(245,  0,218,255),
                        KeywordColor= C(255,255, 58,164),
                        BloomWide  = C(205, 52,216,255), BloomTight = C(195,255, 84,186),
                        LineMid    = C(240,102,236,255), LineEdge   = C(  0,255, 84,186),
                        StarFill   = C(255,255,252,206),
                        ParticleA  = C(255, 42,236,255), ParticleB  = C(255,255, 78,178),
                        RibbonRgb  = C(255, 22, 16, 68),
                        PrismCyan  = C(235,  0,248,255), PrismMagenta = C(235,255, 24,146),
                    };
                // This block omits IsDarkInk. LineEdge (0,255,190,72) differs from LineMid
                // (235,255,222,122). The label must be exactly "gold_sapphire";
                // "uq_royal_sapphire" and "exs_arctic_sapphire" are other entries.
                case "gold_sapphire":
                    return new ThemePalette
                    {
                        BaseTop    = C(248,226,246,255), BaseMid    = C(248,180,224,255), BaseBot = C(248,120,190,255),
                        LitTop     = C(255,255,253,232), LitMid     = C(255,255,222,122), LitBot  = C(255,255,168, 52),
                        PeakColor  = C(255,255,255,246), StrokeColor  = C(255, 20, 18, 58),
                        OuterStickerColor = C(245,255,250,236), DropPlateColor = C(230, 56,128,255),
                        KeywordColor= C(255,255,214, 72),
                        BloomWide  = C(195,255,188, 66), BloomTight = C(185,110,204,255),
                        LineMid    = C(235,255,222,122), LineEdge   = C(  0,255,190, 72),
                        StarFill   = C(255,255,248,204),
                        ParticleA  = C(255,255,226,118), ParticleB  = C(245,138,222,255),
                        RibbonRgb  = C(255, 12, 18, 52),
                        PrismCyan  = C(210, 72,218,255), PrismMagenta = C(210,255,168, 62),
                    };
                // LitTop is C(255,255,255,255). This block omits IsDarkInk and is the last to do
                // so before the cinema_ cases, which set the flag explicitly. "crimson_rose" is
                // independent of "crimson_eclipse".
                case "crimson_rose":
                    return new ThemePalette
                    {
                        BaseTop    = C(250,255,246,250), BaseMid    = C(250,255,224,238), BaseBot = C(250,255,184,214),
                        LitTop     = C(255,255,255,255), LitMid     = C(255,255,214,236), LitBot  = C(255,255,126,180),
                        PeakColor  = C(255,255,248,252), StrokeColor  = C(255, 96, 16, 52),
                        OuterStickerColor = C(240,255,244,248), DropPlateColor = C(225,255, 88,152),
                        KeywordColor= C(255,255, 86,148),
                        BloomWide  = C(200,255, 98,158), BloomTight = C(175,255,188,220),
                        LineMid    = C(235,255,186,218), LineEdge   = C(  0,255,118,174),
                        StarFill   = C(255,255,240,248),
                        ParticleA  = C(250,255,126,178), ParticleB  = C(250,255,230,242),
                        RibbonRgb  = C(255, 76, 16, 44),
                        PrismCyan  = C(205,148,228,255), PrismMagenta = C(220,255, 62,138),
                    };
                // The first case to write IsDarkInk = false explicitly. Where ThemePalette's
                // default is also false, this matches the blocks that omit it. BaseTop and BaseMid
                // are given the same call C(255,250,246,238). LineEdge repeats LineMid's
                // 196,56,72, and OuterStickerColor uses the nearby 198,56,72.
                case "cinema_wafu_carmine":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 250, 246, 238), BaseMid    = C(255, 250, 246, 238), BaseBot = C(255, 246, 240, 230),
                        LitTop     = C(255, 255, 244, 242), LitMid     = C(255, 248, 214, 218), LitBot  = C(255, 244, 206, 210),
                        PeakColor  = C(255, 255, 246, 242), StrokeColor  = C(255,  20, 11, 16),
                        OuterStickerColor = C(255, 198, 56, 72), DropPlateColor = C(220, 14, 8, 12),
                        KeywordColor= C(255, 232, 168, 174),
                        BloomWide  = C(120, 194, 52, 70), BloomTight = C(140, 244, 196, 178),
                        LineMid    = C(220, 196, 56, 72), LineEdge   = C(  0, 196, 56, 72),
                        StarFill   = C(255, 252, 236, 224),
                        ParticleA  = C(255, 236, 118, 86), ParticleB  = C(255, 255, 216, 168),
                        RibbonRgb  = C(255,  26, 12, 18),
                        PrismCyan  = C(180, 228, 166, 174), PrismMagenta = C(180, 196, 52, 70),
                    };
                // Sets IsDarkInk = true. BaseTop and BaseMid share C(255,42,18,26). StrokeColor,
                // OuterStickerColor and RibbonRgb are all C(255,252,248,244), and DropPlateColor
                // reuses the last three numbers with 140 first. LineEdge repeats LineMid's
                // 152,38,52.
                case "cinema_wafu_ink_light":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255, 42, 18, 26), BaseMid    = C(255, 42, 18, 26), BaseBot = C(255, 36, 14, 22),
                        LitTop     = C(255, 112, 26, 40), LitMid     = C(255, 128, 30, 46), LitBot  = C(255, 118, 26, 42),
                        PeakColor  = C(255, 164, 38, 54), StrokeColor  = C(255, 252, 248, 244),
                        OuterStickerColor = C(255, 252, 248, 244), DropPlateColor = C(140, 252, 248, 244),
                        KeywordColor= C(255, 142, 34, 48),
                        BloomWide  = C( 90, 252, 244, 240), BloomTight = C(120, 255, 250, 246),
                        LineMid    = C(220, 152, 38, 52), LineEdge   = C(  0, 152, 38, 52),
                        StarFill   = C(255, 176, 46, 62),
                        ParticleA  = C(255, 198, 56, 72), ParticleB  = C(255, 232,146,112),
                        RibbonRgb  = C(255, 252, 248, 244),
                        PrismCyan  = C(180, 168, 48, 64), PrismMagenta = C(180, 118, 24, 38),
                    };
                // Sets IsDarkInk = false. BaseTop and BaseMid share C(255,252,251,248). LineEdge
                // repeats LineMid's 222,192,132. The extra spacing inside some C calls in these
                // cinema_ blocks is only layout and does not change the values.
                case "cinema_exs_champagne":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 252, 251, 248), BaseMid    = C(255, 252, 251, 248), BaseBot = C(255, 248, 245, 240),
                        LitTop     = C(255, 255, 250, 238), LitMid     = C(255, 244, 224, 182), LitBot  = C(255, 238, 214, 168),
                        PeakColor  = C(255, 255, 248, 232), StrokeColor  = C(255,  20, 16, 22),
                        OuterStickerColor = C(255, 224,194, 134), DropPlateColor = C(220, 12, 10, 16),
                        KeywordColor= C(255, 238, 212, 158),
                        BloomWide  = C(110, 222,188,124), BloomTight = C(130, 252,240,212),
                        LineMid    = C(220, 222,192,132), LineEdge   = C(  0, 222,192,132),
                        StarFill   = C(255, 252,242,218),
                        ParticleA  = C(255, 242,218,158), ParticleB  = C(255, 206, 76, 94),
                        RibbonRgb  = C(255,  22, 16, 24),
                        PrismCyan  = C(180, 238,212,162), PrismMagenta = C(180, 196, 68, 86),
                    };
                // Sets IsDarkInk = true. BaseTop and BaseMid share C(255,28,32,42). StrokeColor,
                // OuterStickerColor and RibbonRgb are all C(255,255,255,255), and DropPlateColor
                // and BloomWide reuse 255,255,255 after first arguments of 130 and 80. LineEdge
                // repeats LineMid's 146,108,62.
                case "cinema_exs_graphite":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  28, 32, 42), BaseMid    = C(255,  28, 32, 42), BaseBot = C(255,  24, 28, 38),
                        LitTop     = C(255,  86, 44, 52), LitMid     = C(255, 104, 52, 58), LitBot  = C(255,  92, 46, 52),
                        PeakColor  = C(255, 148, 92, 52), StrokeColor  = C(255, 255, 255, 255),
                        OuterStickerColor = C(255, 255, 255, 255), DropPlateColor = C(130, 255, 255, 255),
                        KeywordColor= C(255, 128, 66, 54),
                        BloomWide  = C( 80, 255, 255, 255), BloomTight = C(110, 255, 252, 246),
                        LineMid    = C(220, 146,108, 62), LineEdge   = C(  0, 146,108, 62),
                        StarFill   = C(255, 164,122, 68),
                        ParticleA  = C(255, 208,166, 96), ParticleB  = C(255, 178, 58, 76),
                        RibbonRgb  = C(255, 255, 255, 255),
                        PrismCyan  = C(180, 168,128, 72), PrismMagenta = C(180, 152, 56, 72),
                    };
                // Sets IsDarkInk = false. The label starts "exs_" without "cinema_", so
                // "cinema_exs_crimson_requiem" would reach default. LineEdge repeats LineMid's
                // 248,108,96.
                case "exs_crimson_requiem":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,252,248), BaseMid    = C(255, 252,240,232), BaseBot = C(255, 244,218,206),
                        LitTop     = C(255, 255,254,242), LitMid     = C(255, 255,198, 96), LitBot  = C(255, 238, 78, 86),
                        PeakColor  = C(255, 255,234,168), StrokeColor  = C(255,  42,  8, 18),
                        OuterStickerColor = C(255, 255,246,236), DropPlateColor = C(208, 24,  4, 10),
                        KeywordColor= C(255, 255,196, 88),
                        BloomWide  = C( 92, 232, 62, 74), BloomTight = C(102, 255,216,156),
                        LineMid    = C(232, 248,108, 96), LineEdge   = C(  0, 248,108, 96),
                        StarFill   = C(255, 255,236,184),
                        ParticleA  = C(255, 248, 84, 96), ParticleB  = C(255, 255,212,114),
                        RibbonRgb  = C(255,  38,  8, 16),
                        PrismCyan  = C(188, 255,188, 92), PrismMagenta = C(196, 244, 58, 88),
                    };
                // Sets IsDarkInk = false. StrokeColor and RibbonRgb are the identical call
                // C(255,10,28,66). LineEdge repeats LineMid's 112,206,255. The label is
                // independent of "gold_sapphire" and "uq_royal_sapphire".
                case "exs_arctic_sapphire":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 250,254,255), BaseMid    = C(255, 236,248,255), BaseBot = C(255, 214,236,255),
                        LitTop     = C(255, 255,255,255), LitMid     = C(255, 146,224,255), LitBot  = C(255,  76,174,255),
                        PeakColor  = C(255, 232,250,255), StrokeColor  = C(255,  10, 28, 66),
                        OuterStickerColor = C(255, 244,252,255), DropPlateColor = C(204,  6, 18, 46),
                        KeywordColor= C(255, 134,222,255),
                        BloomWide  = C( 90,  68,172,255), BloomTight = C(100, 214,244,255),
                        LineMid    = C(228, 112,206,255), LineEdge   = C(  0, 112,206,255),
                        StarFill   = C(255, 236,250,255),
                        ParticleA  = C(255, 112,208,255), ParticleB  = C(255, 218,242,255),
                        RibbonRgb  = C(255,  10, 28, 66),
                        PrismCyan  = C(192,  86,218,255), PrismMagenta = C(172,162,142,255),
                    };
                // Sets IsDarkInk = true. StrokeColor, OuterStickerColor and RibbonRgb are all
                // C(255,255,255,255), a trio that many later IsDarkInk blocks repeat. LineEdge
                // repeats LineMid's 38,134,216. DropPlateColor and BloomTight reuse 255,255,255
                // after 138 and 132.
                case "bsus_cyber_cobalt_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  18, 46,102), BaseMid    = C(255,  24, 62,128), BaseBot = C(255,  14, 36, 84),
                        LitTop     = C(255,  18,126,206), LitMid     = C(255, 214, 72,128), LitBot  = C(255,  22,112,186),
                        PeakColor  = C(255,  28,152,228), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(138, 255,255,255),
                        KeywordColor= C(255, 214, 66,124),
                        BloomWide  = C( 90, 146,214,255), BloomTight = C(132, 255,255,255),
                        LineMid    = C(224,  38,134,216), LineEdge   = C(  0,  38,134,216),
                        StarFill   = C(255,  42,148,224),
                        ParticleA  = C(255,  36,142,226), ParticleB  = C(255, 222, 84,142),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(184,  26,168,242), PrismMagenta = C(178,224, 68,142),
                    };
                // Sets IsDarkInk = true, with StrokeColor, OuterStickerColor and RibbonRgb all
                // C(255,255,255,255) and BloomTight reusing 255,255,255 after 142. LineEdge
                // repeats LineMid's 112,102,224. The "ona_" prefix links nothing; each ona_ case
                // is matched and built separately.
                case "ona_frost_twilight_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  28, 34, 98), BaseMid    = C(255,  62, 40,126), BaseBot = C(255, 108, 42,132),
                        LitTop     = C(255,  28,124,214), LitMid     = C(255, 134, 58,192), LitBot  = C(255, 206, 62,146),
                        PeakColor  = C(255,  42,146,232), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(152, 255,255,255),
                        KeywordColor= C(255, 206, 58,146),
                        BloomWide  = C( 96, 168,218,255), BloomTight = C(142, 255,255,255),
                        LineMid    = C(226, 112,102,224), LineEdge   = C(  0, 112,102,224),
                        StarFill   = C(255,  76,174,242),
                        ParticleA  = C(255,  68,168,240), ParticleB  = C(255, 218, 86,166),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(182,  46,182,246), PrismMagenta = C(180,224, 82,168),
                    };
                // Sets IsDarkInk = true. StrokeColor, OuterStickerColor and RibbonRgb are again
                // all C(255,255,255,255). LineEdge repeats LineMid's 206,92,158. PrismCyan and
                // PrismMagenta use unrelated triples.
                case "ona_pastel_berry_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  82, 22, 74), BaseMid    = C(255, 118, 30, 96), BaseBot = C(255,  66, 26, 92),
                        LitTop     = C(255, 212, 58,134), LitMid     = C(255, 152, 62,198), LitBot  = C(255,  42,140,220),
                        PeakColor  = C(255, 224, 74,148), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(150, 255,255,255),
                        KeywordColor= C(255, 218, 66,142),
                        BloomWide  = C( 94, 248,188,222), BloomTight = C(142, 255,255,255),
                        LineMid    = C(226, 206, 92,158), LineEdge   = C(  0, 206, 92,158),
                        StarFill   = C(255, 226, 92,162),
                        ParticleA  = C(255, 228, 96,164), ParticleB  = C(255,  86,178,242),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(176,  66,182,244), PrismMagenta = C(184,232, 78,152),
                    };
                // Sets IsDarkInk = false. BaseTop, LitTop, PeakColor and OuterStickerColor are all
                // C(255,255,255,255), and StrokeColor equals RibbonRgb at C(255,20,38,102). So the
                // same prefix "ona_" covers palettes with either flag value.
                case "ona_illumination_cyan":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,255,255), BaseMid    = C(255, 246,251,255), BaseBot = C(255, 228,242,255),
                        LitTop     = C(255, 255,255,255), LitMid     = C(255, 198,238,255), LitBot  = C(255, 224,204,255),
                        PeakColor  = C(255, 255,255,255), StrokeColor  = C(255,  20, 38,102),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(158,  16, 26, 72),
                        KeywordColor= C(255, 166,236,255),
                        BloomWide  = C( 96,  96,176,255), BloomTight = C(132, 196,236,255),
                        LineMid    = C(230, 118,204,255), LineEdge   = C(  0, 118,204,255),
                        StarFill   = C(255, 232,248,255),
                        ParticleA  = C(255, 126,222,255), ParticleB  = C(255, 214,158,255),
                        RibbonRgb  = C(255,  20, 38,102),
                        PrismCyan  = C(192,  82,224,255), PrismMagenta = C(178,218,134,255),
                    };
                // Sets IsDarkInk = false. StrokeColor and RibbonRgb are the identical call
                // C(255,72,26,58). OuterStickerColor is C(255,255,255,255). LineEdge repeats
                // LineMid's 244,156,196.
                case "ona_latte_rose":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,253,250), BaseMid    = C(255, 255,246,249), BaseBot = C(255, 252,234,242),
                        LitTop     = C(255, 255,252,240), LitMid     = C(255, 255,218,232), LitBot  = C(255, 255,224,182),
                        PeakColor  = C(255, 255,250,242), StrokeColor  = C(255,  72, 26, 58),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(156,  54, 20, 46),
                        KeywordColor= C(255, 255,216,168),
                        BloomWide  = C( 92, 242,156,198), BloomTight = C(128, 255,230,238),
                        LineMid    = C(228, 244,156,196), LineEdge   = C(  0, 244,156,196),
                        StarFill   = C(255, 255,242,236),
                        ParticleA  = C(255, 255,178,212), ParticleB  = C(255, 255,218,146),
                        RibbonRgb  = C(255,  72, 26, 58),
                        PrismCyan  = C(176, 128,218,255), PrismMagenta = C(188,255,148,198),
                    };
                // Sets IsDarkInk = false. Seven fields, namely BaseTop, BaseMid, LitTop,
                // PeakColor, OuterStickerColor, StarFill and ParticleB, are all
                // C(255,255,255,255). The same seven are written the same way in the other two
                // airy_ blocks. The three airy_ palettes differ only in their remaining fields,
                // each an independent literal.
                case "airy_sky_cerulean":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,255,255), BaseMid    = C(255, 255,255,255), BaseBot = C(255, 240,249,255),
                        LitTop     = C(255, 255,255,255), LitMid     = C(255, 224,244,255), LitBot  = C(255, 204,236,255),
                        PeakColor  = C(255, 255,255,255), StrokeColor  = C(255,  38,132,206),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(120,  42,118,178),
                        KeywordColor= C(255, 218,242,255),
                        BloomWide  = C( 90,  96,186,244), BloomTight = C(120, 224,246,255),
                        LineMid    = C(230,  82,174,234), LineEdge   = C(  0,  82,174,234),
                        StarFill   = C(255, 255,255,255),
                        ParticleA  = C(255, 116,206,248), ParticleB  = C(255, 255,255,255),
                        RibbonRgb  = C(255,  58,148,214),
                        PrismCyan  = C(210,  48,212,255), PrismMagenta = C(195,118, 96,255),
                    };
                // Sets IsDarkInk = false. It repeats the airy_ layout: BaseTop, BaseMid, LitTop,
                // PeakColor, OuterStickerColor, StarFill and ParticleB are C(255,255,255,255).
                // LineEdge repeats LineMid's 222,118,148, and StrokeColor (255,198,62,102) differs
                // from RibbonRgb (255,210,98,128).
                case "airy_sakura_rose":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,255,255), BaseMid    = C(255, 255,255,255), BaseBot = C(255, 255,245,249),
                        LitTop     = C(255, 255,255,255), LitMid     = C(255, 255,232,242), LitBot  = C(255, 255,214,230),
                        PeakColor  = C(255, 255,255,255), StrokeColor  = C(255, 198, 62,102),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(120, 174, 72,102),
                        KeywordColor= C(255, 255,228,238),
                        BloomWide  = C( 90, 232,134,164), BloomTight = C(120, 255,234,242),
                        LineMid    = C(230, 222,118,148), LineEdge   = C(  0, 222,118,148),
                        StarFill   = C(255, 255,255,255),
                        ParticleA  = C(255, 242,168,192), ParticleB  = C(255, 255,255,255),
                        RibbonRgb  = C(255, 210, 98,128),
                        PrismCyan  = C(205,  86,212,255), PrismMagenta = C(205,236, 78,134),
                    };
                // Sets IsDarkInk = false and writes the same seven all-255 fields as the other
                // airy_ blocks. LineEdge repeats LineMid's 104,144,238. "airy_indigo_star" is
                // unrelated to "wafu_gold_indigo".
                case "airy_indigo_star":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,255,255), BaseMid    = C(255, 255,255,255), BaseBot = C(255, 242,247,255),
                        LitTop     = C(255, 255,255,255), LitMid     = C(255, 226,238,255), LitBot  = C(255, 206,224,255),
                        PeakColor  = C(255, 255,255,255), StrokeColor  = C(255,  62, 96,204),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(120,  48, 76,162),
                        KeywordColor= C(255, 224,236,255),
                        BloomWide  = C( 90, 108,148,242), BloomTight = C(120, 228,240,255),
                        LineMid    = C(230, 104,144,238), LineEdge   = C(  0, 104,144,238),
                        StarFill   = C(255, 255,255,255),
                        ParticleA  = C(255, 134,196,255), ParticleB  = C(255, 255,255,255),
                        RibbonRgb  = C(255,  76,112,210),
                        PrismCyan  = C(215,  56,216,255), PrismMagenta = C(200,134, 92,255),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 248,162,72. DropPlateColor
                // (210,18,8,6) and StrokeColor (255,26,14,8) are separate. The label is
                // independent of "solar_amber" and "ama1plus_sunset_amber".
                case "silverio_eclipse_amber":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,249,240), BaseMid    = C(255, 252,240,220), BaseBot = C(255, 242,218,184),
                        LitTop     = C(255, 255,238,196), LitMid     = C(255, 255,182, 86), LitBot  = C(255, 232,114, 46),
                        PeakColor  = C(255, 255,244,214), StrokeColor  = C(255,  26, 14,  8),
                        OuterStickerColor = C(255, 244,168, 76), DropPlateColor = C(210,  18,  8,  6),
                        KeywordColor= C(255, 255,192, 92),
                        BloomWide  = C(145, 238,122, 42), BloomTight = C(165, 255,214,134),
                        LineMid    = C(235, 248,162, 72), LineEdge   = C(  0, 248,162, 72),
                        StarFill   = C(255, 255,232,174),
                        ParticleA  = C(255, 255,168, 68), ParticleB  = C(255, 236, 86, 42),
                        RibbonRgb  = C(255,  32, 16, 10),
                        PrismCyan  = C(190, 255,198,112), PrismMagenta = C(190,226, 76, 48),
                    };
                // Sets IsDarkInk = false. "silverio_starsea_azure" and "astral_starsea" are
                // separate labels; this one sets the flag explicitly and the other omits it.
                // LineEdge repeats LineMid's 128,214,255.
                case "silverio_starsea_azure":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 246,252,255), BaseMid    = C(255, 228,244,255), BaseBot = C(255, 196,228,255),
                        LitTop     = C(255, 236,252,255), LitMid     = C(255, 124,224,255), LitBot  = C(255,  58,142,255),
                        PeakColor  = C(255, 238,252,255), StrokeColor  = C(255,  10, 18, 38),
                        OuterStickerColor = C(255, 112,206,255), DropPlateColor = C(210,   8, 14, 30),
                        KeywordColor= C(255, 138,232,255),
                        BloomWide  = C(140,  62,168,255), BloomTight = C(165, 192,242,255),
                        LineMid    = C(235, 128,214,255), LineEdge   = C(  0, 128,214,255),
                        StarFill   = C(255, 238,252,255),
                        ParticleA  = C(255, 142,224,255), ParticleB  = C(255, 234,248,255),
                        RibbonRgb  = C(255,  12, 22, 46),
                        PrismCyan  = C(205,  84,232,255), PrismMagenta = C(185,122,116,255),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 246,94,128. StrokeColor
                // (255,34,8,16) and RibbonRgb (255,38,10,18) are close but independent.
                case "silverio_crimson_dusk":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,244,246), BaseMid    = C(255, 255,226,234), BaseBot = C(255, 248,196,212),
                        LitTop     = C(255, 255,232,238), LitMid     = C(255, 255, 98,132), LitBot  = C(255, 212, 32, 72),
                        PeakColor  = C(255, 255,236,242), StrokeColor  = C(255,  34,  8, 16),
                        OuterStickerColor = C(255, 244, 88,122), DropPlateColor = C(210,  24,  6, 12),
                        KeywordColor= C(255, 255,118,146),
                        BloomWide  = C(145, 226, 48, 86), BloomTight = C(165, 255,168,192),
                        LineMid    = C(235, 246, 94,128), LineEdge   = C(  0, 246, 94,128),
                        StarFill   = C(255, 255,228,236),
                        ParticleA  = C(255, 255,108,138), ParticleB  = C(255, 255,206,152),
                        RibbonRgb  = C(255,  38, 10, 18),
                        PrismCyan  = C(190, 255,138,178), PrismMagenta = C(210,228, 36, 78),
                    };
                // Sets IsDarkInk = false. A request for "silverio_phantom_violet" gets this block
                // and never the earlier "phantom_violet", because matching uses the whole string.
                // LineEdge repeats LineMid's 186,134,255.
                case "silverio_phantom_violet":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 249,244,255), BaseMid    = C(255, 234,222,255), BaseBot = C(255, 212,194,252),
                        LitTop     = C(255, 242,232,255), LitMid     = C(255, 196,138,255), LitBot  = C(255, 126, 74,255),
                        PeakColor  = C(255, 244,236,255), StrokeColor  = C(255,  20, 10, 40),
                        OuterStickerColor = C(255, 184,126,255), DropPlateColor = C(210,  14,  8, 30),
                        KeywordColor= C(255, 204,146,255),
                        BloomWide  = C(150, 148, 84,255), BloomTight = C(175, 222,186,255),
                        LineMid    = C(235, 186,134,255), LineEdge   = C(  0, 186,134,255),
                        StarFill   = C(255, 246,236,255),
                        ParticleA  = C(255, 198,142,255), ParticleB  = C(255, 124,212,255),
                        RibbonRgb  = C(255,  24, 14, 48),
                        PrismCyan  = C(200, 118,224,255), PrismMagenta = C(215,186, 94,255),
                    };
                // The only silverio_ case that sets IsDarkInk = true. StrokeColor,
                // OuterStickerColor and RibbonRgb are all C(255,255,255,255), and DropPlateColor
                // and BloomTight reuse 255,255,255 after 130 and 120. LineEdge repeats LineMid's
                // 68,96,144.
                case "silverio_white_eclipse_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  20, 25, 38), BaseMid    = C(255,  26, 33, 50), BaseBot = C(255,  18, 22, 34),
                        LitTop     = C(255,  42, 74,128), LitMid     = C(255, 116, 44, 72), LitBot  = C(255,  62, 48, 92),
                        PeakColor  = C(255,  58, 96,158), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(130, 255,255,255),
                        KeywordColor= C(255, 132, 46, 72),
                        BloomWide  = C( 95, 108,138,186), BloomTight = C(120, 255,255,255),
                        LineMid    = C(220,  68, 96,144), LineEdge   = C(  0,  68, 96,144),
                        StarFill   = C(255,  76,108,162),
                        ParticleA  = C(255, 116,138,174), ParticleB  = C(255,  72, 92,128),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(180,  68,136,206), PrismMagenta = C(180,146, 54, 92),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 242,206,118. StrokeColor
                // (255,12,22,54) and RibbonRgb (255,16,28,66) are different literals.
                case "uq_royal_sapphire":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 248,251,255), BaseMid    = C(255, 232,242,255), BaseBot = C(255, 208,226,252),
                        LitTop     = C(255, 255,250,224), LitMid     = C(255, 118,192,255), LitBot  = C(255, 248,212,114),
                        PeakColor  = C(255, 255,248,224), StrokeColor  = C(255,  12, 22, 54),
                        OuterStickerColor = C(255, 244,206,112), DropPlateColor = C(210,   8, 16, 42),
                        KeywordColor= C(255, 255,222,128),
                        BloomWide  = C(135,  68,146,242), BloomTight = C(160, 234,244,255),
                        LineMid    = C(235, 242,206,118), LineEdge   = C(  0, 242,206,118),
                        StarFill   = C(255, 255,242,192),
                        ParticleA  = C(255, 112,194,255), ParticleB  = C(255, 252,216,124),
                        RibbonRgb  = C(255,  16, 28, 66),
                        PrismCyan  = C(195,  92,186,255), PrismMagenta = C(185,246,198, 96),
                    };
                // Sets IsDarkInk = false. LitMid and ParticleA are the identical call
                // C(255,255,224,126), and KeywordColor (255,255,226,124) is close but separate.
                // LineEdge repeats LineMid's 248,208,108.
                case "uq_duel_gold":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,252,242), BaseMid    = C(255, 250,238,206), BaseBot = C(255, 238,214,162),
                        LitTop     = C(255, 255,252,232), LitMid     = C(255, 255,224,126), LitBot  = C(255, 226,164, 58),
                        PeakColor  = C(255, 255,250,224), StrokeColor  = C(255,  28, 20, 42),
                        OuterStickerColor = C(255, 252,216,112), DropPlateColor = C(210,  20, 14, 32),
                        KeywordColor= C(255, 255,226,124),
                        BloomWide  = C(135, 236,184, 68), BloomTight = C(160, 255,242,194),
                        LineMid    = C(235, 248,208,108), LineEdge   = C(  0, 248,208,108),
                        StarFill   = C(255, 255,244,198),
                        ParticleA  = C(255, 255,224,126), ParticleB  = C(255, 152,184,255),
                        RibbonRgb  = C(255,  34, 24, 52),
                        PrismCyan  = C(190, 252,214,112), PrismMagenta = C(185,168,128,248),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 248,118,164.
                // OuterStickerColor (255,252,134,174) and KeywordColor (255,255,136,178) are near
                // each other but not shared.
                case "uq_rose_quartet":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,246,250), BaseMid    = C(255, 255,228,238), BaseBot = C(255, 248,202,220),
                        LitTop     = C(255, 255,240,246), LitMid     = C(255, 255,112,158), LitBot  = C(255, 216, 52,108),
                        PeakColor  = C(255, 255,242,248), StrokeColor  = C(255,  44, 12, 32),
                        OuterStickerColor = C(255, 252,134,174), DropPlateColor = C(210,  32,  8, 22),
                        KeywordColor= C(255, 255,136,178),
                        BloomWide  = C(135, 234, 72,128), BloomTight = C(160, 255,196,218),
                        LineMid    = C(235, 248,118,164), LineEdge   = C(  0, 248,118,164),
                        StarFill   = C(255, 255,236,244),
                        ParticleA  = C(255, 255,138,182), ParticleB  = C(255, 255,224,138),
                        RibbonRgb  = C(255,  48, 14, 34),
                        PrismCyan  = C(185, 255,168,198), PrismMagenta = C(200,224, 58,118),
                    };
                // The only uq_ case that sets IsDarkInk = true. StrokeColor, OuterStickerColor and
                // RibbonRgb are all C(255,255,255,255), with DropPlateColor and BloomTight reusing
                // 255,255,255. LineEdge repeats LineMid's 152,112,42.
                case "uq_ivory_crest_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  22, 34, 68), BaseMid    = C(255,  32, 28, 62), BaseBot = C(255,  20, 26, 54),
                        LitTop     = C(255,  48, 88,168), LitMid     = C(255, 146, 52, 92), LitBot  = C(255, 158,112, 34),
                        PeakColor  = C(255,  62, 98,178), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(130, 255,255,255),
                        KeywordColor= C(255, 156, 48, 86),
                        BloomWide  = C( 90, 142,164,212), BloomTight = C(120, 255,255,255),
                        LineMid    = C(225, 152,112, 42), LineEdge   = C(  0, 152,112, 42),
                        StarFill   = C(255, 162,118, 44),
                        ParticleA  = C(255,  68,112,196), ParticleB  = C(255, 178,128, 48),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(175,  58,116,198), PrismMagenta = C(175,168, 56, 98),
                    };
                // Sets IsDarkInk = false. PeakColor and OuterStickerColor are both
                // C(255,255,250,252). LineEdge repeats LineMid's 228,112,156. StrokeColor and
                // RibbonRgb differ.
                case "mahoroba_peach_cream":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,253,249), BaseMid    = C(255, 255,246,249), BaseBot = C(255, 255,232,240),
                        LitTop     = C(255, 255,252,250), LitMid     = C(255, 255,206,224), LitBot  = C(255, 255,168,198),
                        PeakColor  = C(255, 255,250,252), StrokeColor  = C(255, 158, 42, 88),
                        OuterStickerColor = C(255, 255,250,252), DropPlateColor = C(125, 134, 42, 82),
                        KeywordColor= C(255, 255,216,232),
                        BloomWide  = C( 95, 244,132,172), BloomTight = C(125, 255,236,244),
                        LineMid    = C(230, 228,112,156), LineEdge   = C(  0, 228,112,156),
                        StarFill   = C(255, 255,244,248),
                        ParticleA  = C(255, 252,156,188), ParticleB  = C(255, 255,224,152),
                        RibbonRgb  = C(255, 214, 96,138),
                        PrismCyan  = C(195, 255,194,156), PrismMagenta = C(200,238, 92,148),
                    };
                // Sets IsDarkInk = false. Unlike peach_cream, PeakColor (255,255,250,255) and
                // OuterStickerColor (255,255,252,255) differ by one number. LineEdge repeats
                // LineMid's 166,126,248.
                case "mahoroba_lavender_magic":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 253,251,255), BaseMid    = C(255, 246,240,255), BaseBot = C(255, 234,224,255),
                        LitTop     = C(255, 255,252,255), LitMid     = C(255, 216,194,255), LitBot  = C(255, 182,148,255),
                        PeakColor  = C(255, 255,250,255), StrokeColor  = C(255,  84, 52,156),
                        OuterStickerColor = C(255, 255,252,255), DropPlateColor = C(125,  72, 46,136),
                        KeywordColor= C(255, 228,208,255),
                        BloomWide  = C(100, 156,114,246), BloomTight = C(125, 238,226,255),
                        LineMid    = C(230, 166,126,248), LineEdge   = C(  0, 166,126,248),
                        StarFill   = C(255, 252,246,255),
                        ParticleA  = C(255, 192,154,255), ParticleB  = C(255, 255,178,214),
                        RibbonRgb  = C(255, 122, 84,208),
                        PrismCyan  = C(195, 156,198,255), PrismMagenta = C(205,198,108,248),
                    };
                // Sets IsDarkInk = false. OuterStickerColor is C(255,255,255,255). LineEdge
                // repeats LineMid's 82,206,192. StrokeColor (255,24,116,106) and RibbonRgb
                // (255,42,148,136) are independent.
                case "mahoroba_mint_morning":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 248,255,253), BaseMid    = C(255, 236,253,248), BaseBot = C(255, 216,248,240),
                        LitTop     = C(255, 252,255,254), LitMid     = C(255, 172,244,228), LitBot  = C(255, 118,226,204),
                        PeakColor  = C(255, 250,255,254), StrokeColor  = C(255,  24,116,106),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(120,  20, 96, 88),
                        KeywordColor= C(255, 198,248,238),
                        BloomWide  = C( 95,  76,208,192), BloomTight = C(120, 222,252,246),
                        LineMid    = C(230,  82,206,192), LineEdge   = C(  0,  82,206,192),
                        StarFill   = C(255, 248,255,252),
                        ParticleA  = C(255, 128,234,218), ParticleB  = C(255, 255,206,224),
                        RibbonRgb  = C(255,  42,148,136),
                        PrismCyan  = C(200,  96,236,218), PrismMagenta = C(185,248,168,202),
                    };
                // Sets IsDarkInk = true. StrokeColor and OuterStickerColor share
                // C(255,255,250,252), while RibbonRgb is C(255,255,252,254). So this ink block
                // does not use the three-way match seen in several others. LineEdge repeats
                // LineMid's 186,86,136.
                case "mahoroba_berry_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  62, 24, 54), BaseMid    = C(255,  84, 34, 72), BaseBot = C(255,  58, 22, 50),
                        LitTop     = C(255, 184, 56,110), LitMid     = C(255, 152, 62,138), LitBot  = C(255, 112, 46,112),
                        PeakColor  = C(255, 196, 68,122), StrokeColor  = C(255, 255,250,252),
                        OuterStickerColor = C(255, 255,250,252), DropPlateColor = C(130, 255,255,255),
                        KeywordColor= C(255, 198, 56,112),
                        BloomWide  = C( 88, 238,162,196), BloomTight = C(115, 255,250,252),
                        LineMid    = C(225, 186, 86,136), LineEdge   = C(  0, 186, 86,136),
                        StarFill   = C(255, 198, 86,142),
                        ParticleA  = C(255, 224,108,156), ParticleB  = C(255, 158,106,218),
                        RibbonRgb  = C(255, 255,252,254),
                        PrismCyan  = C(180, 168,102,224), PrismMagenta = C(180,216, 72,132),
                    };
                // Sets IsDarkInk = false. BaseTop and OuterStickerColor are C(255,255,255,255), a
                // pairing all three panical_ blocks share. LineEdge repeats LineMid's 255,112,168.
                case "panical_berry_soda":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,255,255), BaseMid    = C(255, 255,248,252), BaseBot = C(255, 255,234,244),
                        LitTop     = C(255, 255,254,226), LitMid     = C(255, 255,212,112), LitBot  = C(255, 255,138,184),
                        PeakColor  = C(255, 255,252,232), StrokeColor  = C(255, 192, 26, 98),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(135, 152, 20, 78),
                        KeywordColor= C(255, 255,222, 92),
                        BloomWide  = C( 95, 246, 86,152), BloomTight = C(125, 255,228,172),
                        LineMid    = C(235, 255,112,168), LineEdge   = C(  0, 255,112,168),
                        StarFill   = C(255, 255,232,104),
                        ParticleA  = C(255, 255,114,174), ParticleB  = C(255, 255,216, 76),
                        RibbonRgb  = C(255, 218, 42,118),
                        PrismCyan  = C(210,  82,234,218), PrismMagenta = C(215,255, 68,146),
                    };
                // Sets IsDarkInk = false, with BaseTop and OuterStickerColor at
                // C(255,255,255,255). LineEdge repeats LineMid's 68,226,172. "panical_lime_mint"
                // is independent of "mint_aqua" and "mahoroba_mint_morning".
                case "panical_lime_mint":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,255,255), BaseMid    = C(255, 246,255,250), BaseBot = C(255, 228,255,242),
                        LitTop     = C(255, 250,255,232), LitMid     = C(255, 154,248,182), LitBot  = C(255,  84,218,242),
                        PeakColor  = C(255, 248,255,244), StrokeColor  = C(255,  18,118, 88),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(130,  14, 96, 72),
                        KeywordColor= C(255, 174,252,142),
                        BloomWide  = C( 95,  58,218,164), BloomTight = C(125, 212,255,236),
                        LineMid    = C(235,  68,226,172), LineEdge   = C(  0,  68,226,172),
                        StarFill   = C(255, 255,236,114),
                        ParticleA  = C(255,  92,238,176), ParticleB  = C(255, 255,214, 88),
                        RibbonRgb  = C(255,  28,152,112),
                        PrismCyan  = C(215,  68,242,212), PrismMagenta = C(195,255,134,188),
                    };
                // Sets IsDarkInk = false, with BaseTop and OuterStickerColor at
                // C(255,255,255,255). LineEdge repeats LineMid's 255,216,108. StrokeColor
                // (255,32,52,138) and RibbonRgb (255,42,68,168) differ.
                case "panical_star_cobalt":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,255,255), BaseMid    = C(255, 242,248,255), BaseBot = C(255, 222,236,255),
                        LitTop     = C(255, 255,252,218), LitMid     = C(255, 255,226,118), LitBot  = C(255, 116,202,255),
                        PeakColor  = C(255, 255,250,224), StrokeColor  = C(255,  32, 52,138),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(135,  22, 38,108),
                        KeywordColor= C(255, 255,228,114),
                        BloomWide  = C(105,  86,144,248), BloomTight = C(130, 255,238,176),
                        LineMid    = C(235, 255,216,108), LineEdge   = C(  0, 255,216,108),
                        StarFill   = C(255, 255,236,128),
                        ParticleA  = C(255, 255,224,104), ParticleB  = C(255, 118,212,255),
                        RibbonRgb  = C(255,  42, 68,168),
                        PrismCyan  = C(215,  84,222,255), PrismMagenta = C(200,255,114,184),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 84,238,214. StrokeColor
                // (255,10,34,60) and RibbonRgb (255,14,42,72) are separate literals.
                case "hhg_election_teal":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 252,255,255), BaseMid    = C(255, 236,254,252), BaseBot = C(255, 212,248,246),
                        LitTop     = C(255, 244,255,236), LitMid     = C(255,  78,238,228), LitBot  = C(255, 148,242, 92),
                        PeakColor  = C(255, 238,255,252), StrokeColor  = C(255,  10, 34, 60),
                        OuterStickerColor = C(255,  96,244,228), DropPlateColor = C(190,   8, 24, 44),
                        KeywordColor= C(255, 152,246, 98),
                        BloomWide  = C(125,  38,212,204), BloomTight = C(145, 184,255,246),
                        LineMid    = C(235,  84,238,214), LineEdge   = C(  0,  84,238,214),
                        StarFill   = C(255, 186,255,138),
                        ParticleA  = C(255,  74,236,224), ParticleB  = C(255, 156,242, 96),
                        RibbonRgb  = C(255,  14, 42, 72),
                        PrismCyan  = C(215,  52,244,234), PrismMagenta = C(195,168,244, 82),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 248,92,156.
                // OuterStickerColor, KeywordColor and ParticleA carry nearby but different
                // triples, so each must be edited on its own.
                case "hhg_moonlight_crimson":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,248,250), BaseMid    = C(255, 255,230,240), BaseBot = C(255, 246,206,226),
                        LitTop     = C(255, 255,236,244), LitMid     = C(255, 255, 88,142), LitBot  = C(255, 188, 68,255),
                        PeakColor  = C(255, 255,238,246), StrokeColor  = C(255,  26, 14, 46),
                        OuterStickerColor = C(255, 255,106,158), DropPlateColor = C(195,  18, 10, 34),
                        KeywordColor= C(255, 255,108,162),
                        BloomWide  = C(130, 232, 58,128), BloomTight = C(155, 255,178,212),
                        LineMid    = C(235, 248, 92,156), LineEdge   = C(  0, 248, 92,156),
                        StarFill   = C(255, 255,232,244),
                        ParticleA  = C(255, 255, 98,156), ParticleB  = C(255, 114,218,255),
                        RibbonRgb  = C(255,  32, 16, 56),
                        PrismCyan  = C(200,  92,224,255), PrismMagenta = C(220,255, 62,134),
                    };
                // Sets IsDarkInk = false. "hhg_blueprint_cobalt" does not match "blueprint_cyan".
                // LineEdge repeats LineMid's 92,198,255, and OuterStickerColor (255,96,204,255)
                // and ParticleA (255,96,206,255) differ in one number.
                case "hhg_blueprint_cobalt":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 246,252,255), BaseMid    = C(255, 228,242,255), BaseBot = C(255, 204,228,255),
                        LitTop     = C(255, 236,250,255), LitMid     = C(255,  92,204,255), LitBot  = C(255,  52,124,255),
                        PeakColor  = C(255, 238,252,255), StrokeColor  = C(255,  12, 26, 54),
                        OuterStickerColor = C(255,  96,204,255), DropPlateColor = C(190,   8, 18, 40),
                        KeywordColor= C(255, 108,216,255),
                        BloomWide  = C(125,  48,148,252), BloomTight = C(145, 186,234,255),
                        LineMid    = C(235,  92,198,255), LineEdge   = C(  0,  92,198,255),
                        StarFill   = C(255, 232,248,255),
                        ParticleA  = C(255,  96,206,255), ParticleB  = C(255, 158,242,114),
                        RibbonRgb  = C(255,  16, 32, 66),
                        PrismCyan  = C(215,  72,224,255), PrismMagenta = C(195,152,118,255),
                    };
                // The only hhg_ case that sets IsDarkInk = true. StrokeColor, OuterStickerColor
                // and RibbonRgb are all C(255,255,255,255), and DropPlateColor and BloomTight
                // reuse 255,255,255 after 130 and 118. LineEdge repeats LineMid's 24,136,118.
                case "hhg_cream_charcoal_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  24, 34, 44), BaseMid    = C(255,  32, 46, 58), BaseBot = C(255,  22, 32, 42),
                        LitTop     = C(255,  16,122,110), LitMid     = C(255, 196, 46, 76), LitBot  = C(255,  36, 98,164),
                        PeakColor  = C(255,  18,134,118), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(130, 255,255,255),
                        KeywordColor= C(255, 196, 42, 74),
                        BloomWide  = C( 88, 138,192,184), BloomTight = C(118, 255,255,255),
                        LineMid    = C(225,  24,136,118), LineEdge   = C(  0,  24,136,118),
                        StarFill   = C(255,  28,148,128),
                        ParticleA  = C(255,  24,138,122), ParticleB  = C(255, 198, 48, 82),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(180,  28,158,144), PrismMagenta = C(180,198, 48, 84),
                    };
                // Sets IsDarkInk = false. "ama1pe_frost_glacier" matches only this block, never
                // the earlier "frost_glacier". LineEdge repeats LineMid's 156,224,255.
                case "ama1pe_frost_glacier":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 248,253,255), BaseMid    = C(255, 234,247,255), BaseBot = C(255, 212,238,255),
                        LitTop     = C(255, 244,254,255), LitMid     = C(255, 146,228,255), LitBot  = C(255, 168,186,255),
                        PeakColor  = C(255, 246,254,255), StrokeColor  = C(255,  20, 46, 84),
                        OuterStickerColor = C(255, 168,228,255), DropPlateColor = C(185,  14, 32, 62),
                        KeywordColor= C(255, 174,234,255),
                        BloomWide  = C(120, 108,196,252), BloomTight = C(145, 218,246,255),
                        LineMid    = C(230, 156,224,255), LineEdge   = C(  0, 156,224,255),
                        StarFill   = C(255, 244,252,255),
                        ParticleA  = C(255, 196,242,255), ParticleB  = C(255, 172,192,255),
                        RibbonRgb  = C(255,  26, 56, 98),
                        PrismCyan  = C(195, 128,232,255), PrismMagenta = C(180,182,168,255),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 252,194,134. StrokeColor
                // (255,56,32,24) and RibbonRgb (255,66,38,28) are independent.
                case "ama1pe_warm_hearth":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,253,246), BaseMid    = C(255, 255,244,228), BaseBot = C(255, 255,230,204),
                        LitTop     = C(255, 255,248,232), LitMid     = C(255, 255,202,134), LitBot  = C(255, 252,154,122),
                        PeakColor  = C(255, 255,248,236), StrokeColor  = C(255,  56, 32, 24),
                        OuterStickerColor = C(255, 255,212,154), DropPlateColor = C(185,  42, 22, 16),
                        KeywordColor= C(255, 255,212,148),
                        BloomWide  = C(115, 244,168,108), BloomTight = C(140, 255,236,206),
                        LineMid    = C(230, 252,194,134), LineEdge   = C(  0, 252,194,134),
                        StarFill   = C(255, 255,244,222),
                        ParticleA  = C(255, 255,218,164), ParticleB  = C(255, 255,178,188),
                        RibbonRgb  = C(255,  66, 38, 28),
                        PrismCyan  = C(185, 255,216,154), PrismMagenta = C(185,248,146,158),
                    };
                // Sets IsDarkInk = true. StrokeColor, OuterStickerColor and RibbonRgb are all
                // C(255,255,255,255). LineEdge repeats LineMid's 76,132,194.
                case "ama1pe_snow_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  22, 43, 72), BaseMid    = C(255,  32, 59, 96), BaseBot = C(255,  20, 38, 66),
                        LitTop     = C(255,  46,108,168), LitMid     = C(255, 124, 72,136), LitBot  = C(255,  66, 98,152),
                        PeakColor  = C(255,  52,118,182), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(130, 255,255,255),
                        KeywordColor= C(255, 136, 72,148),
                        BloomWide  = C( 88, 132,186,234), BloomTight = C(118, 255,255,255),
                        LineMid    = C(225,  76,132,194), LineEdge   = C(  0,  76,132,194),
                        StarFill   = C(255,  84,142,206),
                        ParticleA  = C(255,  74,134,196), ParticleB  = C(255, 136, 94,168),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(175,  62,144,212), PrismMagenta = C(175,146, 86,168),
                    };
                // Sets IsDarkInk = false. "ama1plus_" and "ama1pe_" are different prefixes, and a
                // caller must pass the full label exactly as written here. LineEdge repeats
                // LineMid's 252,198,108.
                case "ama1plus_yukata_wisteria":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,253,251), BaseMid    = C(255, 248,238,255), BaseBot = C(255, 236,220,252),
                        LitTop     = C(255, 255,248,224), LitMid     = C(255, 255,212,112), LitBot  = C(255, 255,152,122),
                        PeakColor  = C(255, 255,248,228), StrokeColor  = C(255,  27, 22, 64),
                        OuterStickerColor = C(255, 255,212,116), DropPlateColor = C(195,  18, 14, 48),
                        KeywordColor= C(255, 255,216,118),
                        BloomWide  = C(125, 242,168, 86), BloomTight = C(145, 255,232,174),
                        LineMid    = C(230, 252,198,108), LineEdge   = C(  0, 252,198,108),
                        StarFill   = C(255, 255,238,172),
                        ParticleA  = C(255, 255,206,102), ParticleB  = C(255, 255,128, 92),
                        RibbonRgb  = C(255,  34, 28, 78),
                        PrismCyan  = C(185, 228,176,255), PrismMagenta = C(195,255,158, 96),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 248,168,86. OuterStickerColor
                // (255,255,198,104) and KeywordColor (255,255,198,102) differ in the last number
                // only.
                case "ama1plus_sunset_amber":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,251,242), BaseMid    = C(255, 255,238,214), BaseBot = C(255, 255,222,186),
                        LitTop     = C(255, 255,246,222), LitMid     = C(255, 255,190, 92), LitBot  = C(255, 242,116, 78),
                        PeakColor  = C(255, 255,248,228), StrokeColor  = C(255,  66, 26, 20),
                        OuterStickerColor = C(255, 255,198,104), DropPlateColor = C(195,  48, 18, 14),
                        KeywordColor= C(255, 255,198,102),
                        BloomWide  = C(125, 244,142, 72), BloomTight = C(145, 255,224,158),
                        LineMid    = C(230, 248,168, 86), LineEdge   = C(  0, 248,168, 86),
                        StarFill   = C(255, 255,238,186),
                        ParticleA  = C(255, 255,204,108), ParticleB  = C(255, 246,122, 92),
                        RibbonRgb  = C(255,  76, 32, 24),
                        PrismCyan  = C(185, 255,208,116), PrismMagenta = C(195,244,112, 82),
                    };
                // Sets IsDarkInk = true. StrokeColor and OuterStickerColor share
                // C(255,255,252,246), and BloomTight reuses 255,252,246 after 118. RibbonRgb
                // (255,255,252,248) differs by one number, so it is not the same value. LineEdge
                // repeats LineMid's 188,52,48.
                case "ama1plus_shiromuku_vermilion":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  31, 25, 28), BaseMid    = C(255,  42, 30, 34), BaseBot = C(255,  28, 22, 25),
                        LitTop     = C(255, 168, 38, 38), LitMid     = C(255, 194, 42, 42), LitBot  = C(255, 146, 32, 36),
                        PeakColor  = C(255, 204, 44, 44), StrokeColor  = C(255, 255,252,246),
                        OuterStickerColor = C(255, 255,252,246), DropPlateColor = C(130, 255,255,255),
                        KeywordColor= C(255, 198, 42, 42),
                        BloomWide  = C( 88, 226,124,118), BloomTight = C(118, 255,252,246),
                        LineMid    = C(225, 188, 52, 48), LineEdge   = C(  0, 188, 52, 48),
                        StarFill   = C(255, 198, 56, 52),
                        ParticleA  = C(255, 214, 78, 72), ParticleB  = C(255, 152,134,124),
                        RibbonRgb  = C(255, 255,252,248),
                        PrismCyan  = C(175, 184,138, 72), PrismMagenta = C(185,198, 46, 48),
                    };
                // Sets IsDarkInk = false. "amass_" and "amassp_" are different prefixes, and
                // neither matches the other's labels. LineEdge repeats LineMid's 246,134,118.
                case "amass_sunset_scarf":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,253,248), BaseMid    = C(255, 255,246,236), BaseBot = C(255, 255,234,216),
                        LitTop     = C(255, 255,250,242), LitMid     = C(255, 255,188,132), LitBot  = C(255, 246,126,146),
                        PeakColor  = C(255, 255,250,244), StrokeColor  = C(255, 158, 60, 44),
                        OuterStickerColor = C(255, 255,252,248), DropPlateColor = C(125, 132, 48, 36),
                        KeywordColor= C(255, 255,206,154),
                        BloomWide  = C( 95, 248,146, 98), BloomTight = C(125, 255,234,212),
                        LineMid    = C(230, 246,134,118), LineEdge   = C(  0, 246,134,118),
                        StarFill   = C(255, 255,242,224),
                        ParticleA  = C(255, 255,178,124), ParticleB  = C(255, 255,142,166),
                        RibbonRgb  = C(255, 186, 82, 64),
                        PrismCyan  = C(195, 255,194,132), PrismMagenta = C(195,244,112,148),
                    };
                // Sets IsDarkInk = false. LitTop and PeakColor share C(255,250,253,255), LitMid
                // and ParticleA share C(255,152,212,255), and OuterStickerColor is all 255.
                // LineEdge repeats LineMid's 124,186,248.
                case "amass_snow_dawn":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 248,251,255), BaseMid    = C(255, 238,246,255), BaseBot = C(255, 224,238,255),
                        LitTop     = C(255, 250,253,255), LitMid     = C(255, 152,212,255), LitBot  = C(255, 168,176,255),
                        PeakColor  = C(255, 250,253,255), StrokeColor  = C(255,  42, 86,140),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(120,  32, 68,116),
                        KeywordColor= C(255, 184,224,255),
                        BloomWide  = C( 95, 112,178,246), BloomTight = C(120, 226,242,255),
                        LineMid    = C(230, 124,186,248), LineEdge   = C(  0, 124,186,248),
                        StarFill   = C(255, 246,252,255),
                        ParticleA  = C(255, 152,212,255), ParticleB  = C(255, 246,176,206),
                        RibbonRgb  = C(255,  62,112,178),
                        PrismCyan  = C(200, 118,218,255), PrismMagenta = C(185,206,148,248),
                    };
                // Sets IsDarkInk = true. StrokeColor, OuterStickerColor and RibbonRgb are all
                // C(255,255,253,250), and BloomTight reuses 255,253,250 after 118. LineEdge
                // repeats LineMid's 184,68,98.
                case "amass_sketchbook_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  43, 36, 32), BaseMid    = C(255,  60, 48, 42), BaseBot = C(255,  38, 32, 28),
                        LitTop     = C(255, 184, 60, 92), LitMid     = C(255,  47,108,166), LitBot  = C(255, 168, 92, 54),
                        PeakColor  = C(255, 192, 64, 96), StrokeColor  = C(255, 255,253,250),
                        OuterStickerColor = C(255, 255,253,250), DropPlateColor = C(130, 255,255,255),
                        KeywordColor= C(255, 196, 62, 98),
                        BloomWide  = C( 88, 206,154,142), BloomTight = C(118, 255,253,250),
                        LineMid    = C(225, 184, 68, 98), LineEdge   = C(  0, 184, 68, 98),
                        StarFill   = C(255, 192, 72,104),
                        ParticleA  = C(255, 196, 78,108), ParticleB  = C(255,  62,124,186),
                        RibbonRgb  = C(255, 255,253,250),
                        PrismCyan  = C(175,  58,122,182), PrismMagenta = C(180,196, 64, 98),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 252,134,116. StrokeColor
                // (255,56,14,26) and RibbonRgb (255,68,18,32) differ.
                case "amassp_lantern_garnet":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,248,246), BaseMid    = C(255, 255,232,226), BaseBot = C(255, 255,212,204),
                        LitTop     = C(255, 255,240,232), LitMid     = C(255, 255,148,112), LitBot  = C(255, 255, 92,126),
                        PeakColor  = C(255, 255,244,238), StrokeColor  = C(255,  56, 14, 26),
                        OuterStickerColor = C(255, 255,152,124), DropPlateColor = C(195,  42, 10, 18),
                        KeywordColor= C(255, 255,162,126),
                        BloomWide  = C(125, 246,102, 92), BloomTight = C(145, 255,204,188),
                        LineMid    = C(230, 252,134,116), LineEdge   = C(  0, 252,134,116),
                        StarFill   = C(255, 255,234,218),
                        ParticleA  = C(255, 255,126, 98), ParticleB  = C(255, 255,198,114),
                        RibbonRgb  = C(255,  68, 18, 32),
                        PrismCyan  = C(185, 255,186,132), PrismMagenta = C(200,248, 86,126),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 234,154,248.
                // OuterStickerColor (255,238,174,255) is close to, but separate from, the other
                // purple-range triples in this block.
                case "amassp_twilight_plum":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 253,248,255), BaseMid    = C(255, 244,232,255), BaseBot = C(255, 232,214,252),
                        LitTop     = C(255, 255,242,250), LitMid     = C(255, 234,168,255), LitBot  = C(255, 255,152,188),
                        PeakColor  = C(255, 255,244,254), StrokeColor  = C(255,  42, 18, 56),
                        OuterStickerColor = C(255, 238,174,255), DropPlateColor = C(195,  30, 12, 42),
                        KeywordColor= C(255, 255,176,206),
                        BloomWide  = C(125, 204,112,232), BloomTight = C(145, 248,214,255),
                        LineMid    = C(230, 234,154,248), LineEdge   = C(  0, 234,154,248),
                        StarFill   = C(255, 255,238,250),
                        ParticleA  = C(255, 246,164,214), ParticleB  = C(255, 255,212,138),
                        RibbonRgb  = C(255,  54, 24, 72),
                        PrismCyan  = C(185, 216,166,255), PrismMagenta = C(195,255,134,182),
                    };
                // Sets IsDarkInk = true. StrokeColor, OuterStickerColor and RibbonRgb are all
                // C(255,255,252,254), and BloomTight reuses 255,252,254 after 118. LineEdge
                // repeats LineMid's 176,74,108.
                case "amassp_clover_bride_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  58, 24, 40), BaseMid    = C(255,  78, 30, 52), BaseBot = C(255,  48, 20, 34),
                        LitTop     = C(255, 168, 56, 92), LitMid     = C(255,  46,122,116), LitBot  = C(255, 148, 48, 82),
                        PeakColor  = C(255, 178, 58, 96), StrokeColor  = C(255, 255,252,254),
                        OuterStickerColor = C(255, 255,252,254), DropPlateColor = C(130, 255,255,255),
                        KeywordColor= C(255, 182, 54, 94),
                        BloomWide  = C( 88, 218,134,164), BloomTight = C(118, 255,252,254),
                        LineMid    = C(225, 176, 74,108), LineEdge   = C(  0, 176, 74,108),
                        StarFill   = C(255, 188, 76,114),
                        ParticleA  = C(255, 218, 88,128), ParticleB  = C(255,  74,162,152),
                        RibbonRgb  = C(255, 255,252,254),
                        PrismCyan  = C(175,  62,154,146), PrismMagenta = C(185,198, 66,108),
                    };
                // Sets IsDarkInk = false. "kgs_" and "kgsed_" are different prefixes;
                // "kgs_sepia_film" and "kgsed_sepia_album_ink" are distinct entries. LineEdge
                // repeats LineMid's 136,204,248.
                case "kgs_shonan_azure":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 252,254,255), BaseMid    = C(255, 240,249,255), BaseBot = C(255, 224,242,255),
                        LitTop     = C(255, 255,254,246), LitMid     = C(255, 255,232,162), LitBot  = C(255, 134,210,255),
                        PeakColor  = C(255, 255,246,206), StrokeColor  = C(255,  20, 74,128),
                        OuterStickerColor = C(255, 248,253,255), DropPlateColor = C(188,  12, 46, 86),
                        KeywordColor= C(255, 255,214,108),
                        BloomWide  = C(118,  86,178,240), BloomTight = C(145, 224,246,255),
                        LineMid    = C(225, 136,204,248), LineEdge   = C(  0, 136,204,248),
                        StarFill   = C(255, 255,244,204),
                        ParticleA  = C(255, 124,192,250), ParticleB  = C(255, 168,152,246),
                        RibbonRgb  = C(255,  18, 66,118),
                        PrismCyan  = C(180,  92,208,255), PrismMagenta = C(170,164,146,246),
                    };
                // Sets IsDarkInk = true. StrokeColor, OuterStickerColor and RibbonRgb are
                // C(255,255,255,255), and DropPlateColor and BloomTight reuse 255,255,255 after
                // 132 and 124. LineEdge repeats LineMid's 48,108,162.
                case "kgs_sunlit_sky_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  24, 58, 98), BaseMid    = C(255,  32, 74,122), BaseBot = C(255,  18, 46, 82),
                        LitTop     = C(255, 198,132, 24), LitMid     = C(255,  36,112,168), LitBot  = C(255, 172,110, 20),
                        PeakColor  = C(255, 208,142, 28), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(132, 255,255,255),
                        KeywordColor= C(255, 192,124, 22),
                        BloomWide  = C( 88, 154,204,244), BloomTight = C(124, 255,255,255),
                        LineMid    = C(220,  48,108,162), LineEdge   = C(  0,  48,108,162),
                        StarFill   = C(255, 204,142, 34),
                        ParticleA  = C(255,  86,144,212), ParticleB  = C(255, 206,146, 42),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(168,  52,136,198), PrismMagenta = C(168,198,138, 42),
                    };
                // Sets IsDarkInk = false, while "sepia_vintage_ink" and "kgsed_sepia_album_ink"
                // set it to true. So the flag follows the label, not any shared "sepia" wording.
                // LineEdge repeats LineMid's 212,162,108.
                case "kgs_sepia_film":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,246,232), BaseMid    = C(255, 246,232,210), BaseBot = C(255, 232,212,184),
                        LitTop     = C(255, 255,250,236), LitMid     = C(255, 244,196,132), LitBot  = C(255, 218,158, 96),
                        PeakColor  = C(255, 255,236,198), StrokeColor  = C(255,  68, 40, 24),
                        OuterStickerColor = C(255, 248,232,206), DropPlateColor = C(196,  44, 24, 14),
                        KeywordColor= C(255, 248,192,118),
                        BloomWide  = C(110, 192,136, 84), BloomTight = C(132, 248,224,192),
                        LineMid    = C(218, 212,162,108), LineEdge   = C(  0, 212,162,108),
                        StarFill   = C(255, 248,222,178),
                        ParticleA  = C(255, 228,184,132), ParticleB  = C(255, 186,132, 86),
                        RibbonRgb  = C(255,  62, 36, 22),
                        PrismCyan  = C(162, 218,174,126), PrismMagenta = C(162,184,112, 74),
                    };
                // Sets IsDarkInk = false. LineEdge repeats LineMid's 248,202,98. StrokeColor
                // (255,36,48,92) and RibbonRgb (255,32,44,86) differ.
                case "kgs_papilio_gold":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,253,245), BaseMid    = C(255, 255,246,226), BaseBot = C(255, 250,234,196),
                        LitTop     = C(255, 255,254,240), LitMid     = C(255, 255,214,102), LitBot  = C(255, 242,174, 62),
                        PeakColor  = C(255, 255,244,194), StrokeColor  = C(255,  36, 48, 92),
                        OuterStickerColor = C(255, 255,248,224), DropPlateColor = C(192,  24, 34, 72),
                        KeywordColor= C(255, 255,208, 84),
                        BloomWide  = C(124, 242,184, 76), BloomTight = C(148, 255,240,188),
                        LineMid    = C(230, 248,202, 98), LineEdge   = C(  0, 248,202, 98),
                        StarFill   = C(255, 255,236,162),
                        ParticleA  = C(255, 252,206, 86), ParticleB  = C(255, 255,242,176),
                        RibbonRgb  = C(255,  32, 44, 86),
                        PrismCyan  = C(178, 122,214,255), PrismMagenta = C(182,248,196, 82),
                    };
                // Sets IsDarkInk = false. StrokeColor and RibbonRgb are the identical call
                // C(255,38,52,70), and LitTop is all 255. LineEdge repeats LineMid's 188,218,240,
                // and PrismCyan and PrismMagenta both start with 152.
                case "kgs_glass_frost":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 244,250,255), BaseMid    = C(255, 228,240,250), BaseBot = C(255, 212,228,242),
                        LitTop     = C(255, 255,255,255), LitMid     = C(255, 208,232,252), LitBot  = C(255, 176,212,242),
                        PeakColor  = C(255, 244,252,255), StrokeColor  = C(255,  38, 52, 70),
                        OuterStickerColor = C(255, 232,244,252), DropPlateColor = C(168,  26, 38, 54),
                        KeywordColor= C(255, 212,238,255),
                        BloomWide  = C( 98, 168,204,236), BloomTight = C(118, 226,242,255),
                        LineMid    = C(200, 188,218,240), LineEdge   = C(  0, 188,218,240),
                        StarFill   = C(255, 234,246,255),
                        ParticleA  = C(255, 192,222,244), ParticleB  = C(255, 232,244,255),
                        RibbonRgb  = C(255,  38, 52, 70),
                        PrismCyan  = C(152, 168,214,246), PrismMagenta = C(152,204,222,246),
                    };
                // Sets IsDarkInk = true. StrokeColor and RibbonRgb share C(255,255,248,236), and
                // DropPlateColor reuses 255,248,236 after 138. OuterStickerColor (255,255,250,240)
                // is a different literal. LineEdge repeats LineMid's 128,84,52.
                case "kgsed_sepia_album_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  62, 38, 26), BaseMid    = C(255,  76, 48, 32), BaseBot = C(255,  52, 32, 22),
                        LitTop     = C(255, 168, 98, 28), LitMid     = C(255, 128, 66, 26), LitBot  = C(255, 152, 84, 24),
                        PeakColor  = C(255, 186,114, 34), StrokeColor  = C(255, 255,248,236),
                        OuterStickerColor = C(255, 255,250,240), DropPlateColor = C(138, 255,248,236),
                        KeywordColor= C(255, 162, 86, 24),
                        BloomWide  = C( 96, 246,228,198), BloomTight = C(134, 255,250,238),
                        LineMid    = C(214, 128, 84, 52), LineEdge   = C(  0, 128, 84, 52),
                        StarFill   = C(255, 166,108, 52),
                        ParticleA  = C(255, 152,102, 58), ParticleB  = C(255, 196,146, 86),
                        RibbonRgb  = C(255, 255,248,236),
                        PrismCyan  = C(150, 168,122, 78), PrismMagenta = C(150,148, 76, 56),
                    };
                // Sets IsDarkInk = true. StrokeColor, OuterStickerColor and RibbonRgb are
                // C(255,255,255,255), with DropPlateColor and BloomTight reusing 255,255,255.
                // LineEdge repeats LineMid's 38,104,168.
                case "kgsed_summer_cerulean_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  20, 58,104), BaseMid    = C(255,  26, 74,128), BaseBot = C(255,  16, 46, 86),
                        LitTop     = C(255,  24,118,184), LitMid     = C(255, 198,134, 28), LitBot  = C(255,  22,104,166),
                        PeakColor  = C(255, 212,146, 36), StrokeColor  = C(255, 255,255,255),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(142, 255,255,255),
                        KeywordColor= C(255, 194,126, 24),
                        BloomWide  = C( 94, 162,214,252), BloomTight = C(138, 255,255,255),
                        LineMid    = C(218,  38,104,168), LineEdge   = C(  0,  38,104,168),
                        StarFill   = C(255, 210,148, 42),
                        ParticleA  = C(255,  62,136,212), ParticleB  = C(255, 214,156, 48),
                        RibbonRgb  = C(255, 255,255,255),
                        PrismCyan  = C(162,  46,142,212), PrismMagenta = C(158,206,138, 44),
                    };
                // Sets IsDarkInk = true. StrokeColor and RibbonRgb share C(255,255,246,238), while
                // OuterStickerColor is C(255,255,248,242). LineEdge repeats LineMid's 178,76,62.
                case "kgsed_autumn_maple_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  82, 30, 38), BaseMid    = C(255,  98, 38, 46), BaseBot = C(255,  68, 24, 32),
                        LitTop     = C(255, 202,106, 36), LitMid     = C(255, 178, 62, 48), LitBot  = C(255, 188, 92, 34),
                        PeakColor  = C(255, 218,124, 44), StrokeColor  = C(255, 255,246,238),
                        OuterStickerColor = C(255, 255,248,242), DropPlateColor = C(142, 255,244,234),
                        KeywordColor= C(255, 194, 92, 32),
                        BloomWide  = C( 96, 248,194,158), BloomTight = C(136, 255,246,236),
                        LineMid    = C(218, 178, 76, 62), LineEdge   = C(  0, 178, 76, 62),
                        StarFill   = C(255, 216,128, 52),
                        ParticleA  = C(255, 196, 78, 62), ParticleB  = C(255, 224,142, 62),
                        RibbonRgb  = C(255, 255,246,238),
                        PrismCyan  = C(156, 216,142, 74), PrismMagenta = C(162,188, 64, 72),
                    };
                // Sets IsDarkInk = true. StrokeColor and RibbonRgb share C(255,246,252,255), and
                // OuterStickerColor (255,250,254,255) differs. LineEdge repeats LineMid's
                // 86,118,142.
                case "kgsed_rain_slate_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  36, 52, 66), BaseMid    = C(255,  46, 64, 80), BaseBot = C(255,  30, 44, 58),
                        LitTop     = C(255,  52,114,154), LitMid     = C(255,  68,134,172), LitBot  = C(255,  44, 98,136),
                        PeakColor  = C(255,  76,148,188), StrokeColor  = C(255, 246,252,255),
                        OuterStickerColor = C(255, 250,254,255), DropPlateColor = C(142, 242,248,252),
                        KeywordColor= C(255,  56,118,158),
                        BloomWide  = C( 96, 196,214,228), BloomTight = C(136, 248,252,255),
                        LineMid    = C(212,  86,118,142), LineEdge   = C(  0,  86,118,142),
                        StarFill   = C(255, 112,152,182),
                        ParticleA  = C(255,  96,126,148), ParticleB  = C(255, 138,168,188),
                        RibbonRgb  = C(255, 246,252,255),
                        PrismCyan  = C(154,  82,146,188), PrismMagenta = C(148,116,124,168),
                    };
                // The only kgsed_ case with IsDarkInk = false, so the kgsed_ prefix does not
                // decide the flag. StrokeColor and RibbonRgb share C(255,18,32,58). BloomWide and
                // BloomTight start with 52 and 58, lower than in the neighbouring blocks. LineEdge
                // repeats LineMid's 248,214,134.
                case "kgsed_lantern_starlight":
                    return new ThemePalette
                    {
                        IsDarkInk = false,
                        BaseTop    = C(255, 255,252,244), BaseMid    = C(255, 248,242,228), BaseBot = C(255, 236,228,208),
                        LitTop     = C(255, 255,254,246), LitMid     = C(255, 255,222,132), LitBot  = C(255, 244,188, 92),
                        PeakColor  = C(255, 255,244,196), StrokeColor  = C(255,  18, 32, 58),
                        OuterStickerColor = C(255, 252,246,232), DropPlateColor = C(196,  12, 22, 42),
                        KeywordColor= C(255, 255,216,118),
                        BloomWide  = C( 52, 236,192,108), BloomTight = C( 58, 255,244,208),
                        LineMid    = C(228, 248,214,134), LineEdge   = C(  0, 248,214,134),
                        StarFill   = C(255, 255,242,186),
                        ParticleA  = C(255, 255,224,132), ParticleB  = C(255, 182,218,255),
                        RibbonRgb  = C(255,  18, 32, 58),
                        PrismCyan  = C(174, 144,214,255), PrismMagenta = C(176,252,206,114),
                    };
                // The last named case. It sets IsDarkInk = true, StrokeColor and RibbonRgb share
                // C(255,255,252,254), and OuterStickerColor is all 255. LineEdge repeats LineMid's
                // 212,112,148. New themes can go anywhere among the case labels, as long as they
                // come before default.
                case "kgsed_sakura_epilogue_ink":
                    return new ThemePalette
                    {
                        IsDarkInk = true,
                        BaseTop    = C(255,  92, 36, 62), BaseMid    = C(255, 108, 46, 74), BaseBot = C(255,  76, 28, 52),
                        LitTop     = C(255, 208, 86,128), LitMid     = C(255, 196,122, 54), LitBot  = C(255, 182, 66,108),
                        PeakColor  = C(255, 224,112,146), StrokeColor  = C(255, 255,252,254),
                        OuterStickerColor = C(255, 255,255,255), DropPlateColor = C(144, 255,250,252),
                        KeywordColor= C(255, 196, 68,108),
                        BloomWide  = C( 98, 252,192,214), BloomTight = C(142, 255,252,254),
                        LineMid    = C(220, 212,112,148), LineEdge   = C(  0, 212,112,148),
                        StarFill   = C(255, 232,142,174),
                        ParticleA  = C(255, 236,142,176), ParticleB  = C(255, 248,186,206),
                        RibbonRgb  = C(255, 255,252,254),
                        PrismCyan  = C(156, 238,154,186), PrismMagenta = C(162,214,144, 82),
                    };
                // Reached for null, the empty string and any label not listed above, including
                // names that differ only in case or surrounding spaces. An unrecognised name
                // therefore silently gets this palette and raises no exception. Like the first
                // cases, it omits IsDarkInk and relies on ThemePalette's default. It still builds
                // a new object on each call, so callers never share one instance through this
                // branch.
                default:
                    // Builds the fallback palette from its own literals rather than from any named
                    // case, so editing a named theme never changes what unknown names receive.
                    // LineEdge starts with 0 here as well, and its last three numbers, 92,194,255,
                    // differ from LineMid's, 176,228,255.
                    return new ThemePalette
                    {
                        BaseTop    = C(245,232,240,255), BaseMid  = C(245,198,214,255), BaseBot   = C(245,154,180,252),
                        LitTop     = C(255,255,255,255), LitMid   = C(255,216,244,255), LitBot    = C(255,116,206,255),
                        PeakColor  = C(255,255,254,244), StrokeColor  = C(255, 12, 30, 78),
                        OuterStickerColor = C(240,242,250,255), DropPlateColor = C(225, 54,156,255),
                        KeywordColor= C(255, 96,218,255),
                        BloomWide  = C(195, 68,184,255), BloomTight = C(175,188,242,255),
                        LineMid    = C(230,176,228,255), LineEdge   = C(  0, 92,194,255),
                        StarFill   = C(255,244,252,255),
                        ParticleA  = C(250,136,220,255), ParticleB  = C(250,255,242,182),
                        RibbonRgb  = C(255,  8, 22, 56),
                        PrismCyan  = C(220, 46,236,255), PrismMagenta = C(220,255, 76,178),
                    };
            }
        }
    }
}
