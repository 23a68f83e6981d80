/*
 * Turns a JSON timeline of bilingual Chinese and Japanese lyric events into rendered video frames.
 * The spec file is parsed once: root and style settings give the defaults, and each event is
 * compiled into a CompiledEvent with laid-out text lines, bounds and seeded particles. A single
 * closure then draws every active event at a given time into layered WPF visuals, flattens them
 * into a shared pixel buffer, and runs any per-preset pixel pass over that buffer. The closure
 * either goes to a LiveBridge, renders one PNG, or is driven frame by frame to write raw Pbgra32
 * frames to standard output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace GalgameDorvolin
{
    partial class Program
    {
        /// <summary>
        /// Returns 1 when the spec is missing and 0 otherwise. When live is non-null, nothing is
        /// rendered here: the compiled timeline and the render closure are handed to live under
        /// clipId. Otherwise it writes either a single PNG or a raw frame stream.
        /// </summary>
        internal static int RunMain(string[] args, LiveBridge live = null, int clipId = 0)
        {
            // ── 参数解析 ──
            string spec =null; double fpsNum=30000, fpsDen=1001, ss=0, durOverride=0; string dumpPng=null; double dumpTime=-1;
            // A flag is read only when a value follows it, so a trailing flag such as a lone
            // "--ss" is ignored. Unknown arguments are skipped. Numbers are parsed with the
            // invariant culture, so "29.97" works on any system locale, and a malformed number
            // throws instead of being ignored.
            for (int i=0;i<args.Length;i++){
                if (args[i]=="--spec" && i + 1 < args.Length) spec = args[++i];
                else if (args[i]=="--fps-num" && i + 1 < args.Length) fpsNum = double.Parse(args[++i],CultureInfo.InvariantCulture);
                else if (args[i]=="--fps-den" && i + 1 < args.Length) fpsDen = double.Parse(args[++i],CultureInfo.InvariantCulture);
                else if (args[i]=="--ss" && i + 1 < args.Length) ss = double.Parse(args[++i],CultureInfo.InvariantCulture);
                else if (args[i]=="--duration" && i + 1 < args.Length) durOverride=double.Parse(args[++i],CultureInfo.InvariantCulture);
                else if (args[i]=="--dump-png" && i + 1 < args.Length) dumpPng=args[++i];
                else if (args[i]=="--dump-time" && i + 1 < args.Length) dumpTime=double.Parse(args[++i],CultureInfo.InvariantCulture);
            }
            // Writes the message to stderr and exits with 1 before any JSON is read.
            if (string.IsNullOrEmpty(spec) || !File.Exists(spec)) { Console.Error.WriteLine("[FAIL] 缺少 --spec <timeline.json>"); return 1; }

            // JavaScriptSerializer limits input to 2,097,152 characters by default. This raises
            // the limit to 33,554,432 (32 × 1024 × 1024) so large timelines with many cues still
            // deserialize.
            JavaScriptSerializer ser=new JavaScriptSerializer{MaxJsonLength=33554432};
            string json=File.ReadAllText(spec,System.Text.Encoding.UTF8);
            Dictionary<string,object> root=ser.Deserialize<Dictionary<string,object>>(json);

            // Width and height are truncated to int after the double lookup. A width of 1280 gives
            // each pixel row 1280 × 4 bytes later on.
            int W=(int)GetDouble(root,"width",1280), H=(int)GetDouble(root,"height",720);
            // --duration wins only when it is positive. Otherwise the spec's "duration" is used,
            // with 96.048 seconds passed as the fallback.
            if (durOverride<=0) durOverride=GetDouble(root,"duration",96.048);
            // Every pixel constant below is written for a 720-line frame and multiplied by this
            // factor. For H=1080, resScale is 1.5, so the default Chinese size of 36 becomes 54.
            double resScale=H/720.0;

            // ── 时间轴解析 ──
            var rootStyle=root.ContainsKey("style")?(Dictionary<string,object>)root["style"]:new Dictionary<string,object>();
            // The default slot name is fed to each event's "slot" lookup, and from there it
            // becomes the anchor.
            string styleSlot=GetString(rootStyle,"default_slot","top_center");
            // For art style, style.art_style takes precedence over root art_style. This is the
            // reverse of the motion, bpm, rhythm and particle keys below, where the root-level key
            // wins over the style block.
            string rootArt = GetString(rootStyle, "art_style", GetString(root, "art_style", "crest_foil"));
            string styleMotion=GetString(root,"motion_mode",GetString(rootStyle,"motion_mode","gentle"));
            double rootBpm=GetDouble(root,"bpm",GetDouble(rootStyle,"bpm",0));
            double rootBeatOffset=GetDouble(root,"beat_offset",GetDouble(rootStyle,"beat_offset",0));
            // Rhythm names are trimmed and lower-cased here and again per event at CompiledEvent
            // creation, so " Pulse " and "pulse" match the same style.
            string rootRhythm = GetString(root, "rhythm_style", GetString(rootStyle, "rhythm_style","")).Trim().ToLowerInvariant();
            string rootParticleTheme=GetString(root,"particle_theme",GetString(rootStyle,"particle_theme","none"));
            double rootParticleDensity=GetDouble(root,"particle_density",GetDouble(rootStyle,"particle_density",1.0));
            
            // 多语言独立字重、字体、字号与中日文轨道基线
            string rootFontWeightZh = GetString(rootStyle, "font_weight_zh", "");
            // An empty weight string here leaves the choice to the per-event defaults computed
            // from the art style.
            string rootFontWeightJp = GetString(rootStyle, "font_weight_jp", "");
            string rootFontZh=GetString(rootStyle,"font_zh","Noto Serif SC");
            string rootFontJp=GetString(rootStyle,"font_jp","Noto Serif JP");
            // Size defaults are pre-scaled, but values read from the spec are used as given. At
            // 1080p, a spec "size_zh" of 36 therefore stays 36 and does not become 54.
            double rootSizeZh=GetDouble(rootStyle,"size_zh",36*resScale);
            double rootSizeJp=GetDouble(rootStyle,"size_jp",22*resScale);
            double rootSizeSlogan=GetDouble(rootStyle,"size_slogan",29*resScale);
            // Default vertical position for center_slogan events. An event's own "y" replaces it.
            double rootSloganY=GetDouble(rootStyle,"slogan_y",410*resScale);
            // Letter spacing per track, which CompileTextLine receives for horizontal lines.
            // Vertical lines use their own fixed spacing of 3.2 and 5 scaled units.
            double trackingZh=GetDouble(rootStyle,"tracking_zh",2*resScale);
            double trackingJp=GetDouble(rootStyle,"tracking_jp",1*resScale);

            // "events" is required: indexing the dictionary directly throws KeyNotFoundException
            // when the key is absent.
            var rawEvents=ToObjList(root["events"]);
            var compiled=new List<CompiledEvent>();
            // idx becomes the event's Idx and the seed of its random generator.
            int idx=0;

            foreach (var item in rawEvents) {
                // idx is incremented before the time check, so an event dropped for end ≤ start
                // still uses a number. Later events keep the same index and seed whether or not an
                // earlier one is valid.
                var m=item as Dictionary<string,object>; if(m==null)continue; idx++;
                // Events with zero or negative length are skipped. Start 5, end 5 is dropped;
                // start 5, end 5.01 is kept.
                double start=GetDouble(m,"start",0), end=GetDouble(m,"end",0); if(end<=start)continue;

                string anchor=GetString(m,"anchor","");
                // An explicit "anchor" wins. Otherwise the slot name is mapped: top_lyric to
                // top_center, bottom_lyric to bottom_center, slogan to center_slogan, and any
                // other slot is used as the anchor name unchanged.
                if (string.IsNullOrEmpty(anchor)) {
                    string slot=GetString(m,"slot",styleSlot);
                    if (slot=="top_lyric") anchor="top_center"; else if(slot=="bottom_lyric") anchor="bottom_center"; else if(slot=="slogan") anchor="center_slogan"; else anchor=slot;
                }

                string artStyle=GetString(m,"art_style",rootArt);
                // The cinema flag drives several later choices: the default fx, the default font
                // weights, smoke, forced separation and whether particles are generated.
                bool isCinema=IsCinemaArtStyle(artStyle);
                string motionMode=GetString(m,"motion_mode",styleMotion);
                string theme=GetString(m,"theme","sapphire");
                // cinema 类风格默认 ghost_echo_settle
                string fx = GetString(m, "fx", isCinema ? "ghost_echo_settle" : "wave_bounce");
                
                // Per-event particle settings override the root ones.
                string evtParticleTheme=GetString(m,"particle_theme",rootParticleTheme);
                double evtParticleDensity=GetDouble(m,"particle_density",rootParticleDensity);

                // 时间轴分段动画收尾与微转场
                string exitFx = GetString(m, "exit_fx", "").Trim().ToLowerInvariant();
                // The mid, sub, inter, macro and transition effect names are normalized the same
                // way as exit_fx. Their targets and times are copied as given, with -1 when the
                // time is absent.
                string midFx = GetString(m, "mid_fx", "").Trim().ToLowerInvariant();
                string midTarget = GetString(m, "mid_target", "");
                double midTime = GetDouble(m, "mid_time", -1);
                string subFx = GetString(m, "sub_fx", "").Trim().ToLowerInvariant();
                string subFrom = GetString(m, "sub_from", "");
                double subSwapTime = GetDouble(m, "sub_time", -1);
                string interFx = GetString(m, "inter_fx", "").Trim().ToLowerInvariant();

                // macro_fx 与 transition_fx
                string macroFx = GetString(m, "macro_fx", "").Trim().ToLowerInvariant();
                string transitionFx = GetString(m, "transition_fx", "").Trim().ToLowerInvariant();
                // Rotation in degrees around the centre of the event bounds at render time. Values
                // within ±0.05 are treated as no tilt.
                double tiltDeg    = GetDouble(m, "tilt_deg", 0);

                // "highlight" takes precedence over "highlight_word". Only Chinese lines receive
                // the highlight.
                string hlWord = GetString(m,"highlight",GetString(m,"highlight_word",""));
                
                // 独立中日双语字体和字号配置
                string fontZhEvt=GetString(m,"font_zh",rootFontZh);
                string fontJpEvt=GetString(m,"font_jp",rootFontJp);
                double sizeZhEvt=GetDouble(m,"size_zh",rootSizeZh);
                double sizeJpEvt=GetDouble(m,"size_jp",rootSizeJp);

                // Default Chinese weight: Normal for the airy_halo cinema style, Medium for other
                // cinema styles, and Bold for everything else. Japanese defaults to Normal for
                // cinema and SemiBold otherwise.
                FontWeight defaultWeightZh = isCinema ? (artStyle == "airy_halo" ? FontWeights.Normal : FontWeights.Medium) : FontWeights.Bold;
                FontWeight defaultWeightJp = isCinema ? FontWeights.Normal : FontWeights.SemiBold;
                // An event weight overrides the root style weight, which overrides the art-style
                // default. The chosen string goes through ParseFontWeight with the default passed
                // alongside it.
                FontWeight fontWeightZh = ParseFontWeight(GetString(m, "font_weight_zh", rootFontWeightZh), defaultWeightZh);
                FontWeight fontWeightJp = ParseFontWeight(GetString(m, "font_weight_jp", rootFontWeightJp), defaultWeightJp);

                // 烟雾粒子停靠屏蔽逻辑
                bool allowSmoke = !isCinema;

                double offX=0, offY=0;
                // "offset_xy" needs at least two numbers and is multiplied by resScale. The
                // separate off_x/off_y keys are read only when offset_xy is absent, and they are
                // used unscaled. At 1080p, offset_xy [10,0] moves 15 pixels, while off_x 10 moves
                // 10.
                if (m.ContainsKey("offset_xy") && m["offset_xy"]!=null) {
                    var off=ToObjList(m["offset_xy"]);
                    if (off.Count>=2) { offX=Convert.ToDouble(off[0],CultureInfo.InvariantCulture)*resScale; offY=Convert.ToDouble(off[1],CultureInfo.InvariantCulture)*resScale; }
                } else {
                    if (m.ContainsKey("off_x") && m["off_x"]!=null) offX=GetDouble(m,"off_x",0);
                    if (m.ContainsKey("off_y") && m["off_y"]!=null) offY=GetDouble(m,"off_y",0);
                }

                // Default fades are 0.28 s in and 0.26 s out. "fade_ms" is in milliseconds, so
                // [300,200] gives 0.3 and 0.2. When fade_ms is present, the fade_in/fade_out keys,
                // which are in seconds, are ignored.
                double fadeIn=0.28, fadeOut=0.26;
                if (m.ContainsKey("fade_ms") && m["fade_ms"]!=null) {
                    var f=ToObjList(m["fade_ms"]);
                    if (f.Count>=1) fadeIn=Convert.ToDouble(f[0],CultureInfo.InvariantCulture)/1000.0;
                    if (f.Count>=2) fadeOut=Convert.ToDouble(f[1],CultureInfo.InvariantCulture)/1000.0;
                } else {
                    if (m.ContainsKey("fade_in") && m["fade_in"]!=null) fadeIn=GetDouble(m,"fade_in",fadeIn);
                    if (m.ContainsKey("fade_out") && m["fade_out"]!=null) fadeOut=GetDouble(m,"fade_out",fadeOut);
                }
                // Each fade is capped at 42% of the event length, so the two fades together never
                // exceed 84% of it. For a 0.5 s event, both fades become 0.21 s.
                double dur=end-start; fadeIn=Math.Min(fadeIn,dur*0.42); fadeOut=Math.Min(fadeOut,dur*0.42);

                double kStart=0.08, kEnd=0.8;
                // Karaoke progress runs between these fractions of the event length, 8% to 80% by
                // default. Both ends are replaced only when kara_range has at least two numbers.
                if (m.ContainsKey("kara_range") && m["kara_range"]!=null) { var kr=ToObjList(m["kara_range"]); if (kr.Count>=2) { kStart=Convert.ToDouble(kr[0],CultureInfo.InvariantCulture); kEnd=Convert.ToDouble(kr[1],CultureInfo.InvariantCulture); } }

                string jp=GetString(m,"jp",""), zh=GetString(m,"zh","");
                // evtY is only used for center_slogan placement.
                double evtY=GetDouble(m,"y",rootSloganY);

                // sakura_reassemble forces per-glyph separation on both lines. Cinema styles with
                // a particle theme force it on the Chinese line only, except for credit badges.
                bool forceSepDiff=(fx=="sakura_reassemble");
                bool forceSepAll=forceSepDiff || (isCinema && !string.IsNullOrEmpty(evtParticleTheme) && evtParticleTheme!="none" && anchor!="credit_badge");
                // The poetic flag is passed to every CompileTextLine call and also selects petal
                // particles for non-cinema events.
                bool isPoetic=(artStyle=="sakura_storybook" || theme=="sakura_magic" || theme=="crimson_rose");
                // The seed comes from the event index, so glyph jitter and particles are identical
                // on every run and every frame. For idx 3, the seed is 3×7919+1337 = 25094.
                var rng=new Random(idx*7919+1337);

                var evt=new CompiledEvent{
                    Idx=idx, Start=start, End=end, FadeIn=fadeIn, FadeOut=fadeOut, KaraStartFrac=kStart, KaraEndFrac=kEnd,
                    Anchor=anchor, ArtStyle=artStyle, ThemeName=theme, Preset=fx,
                    MotionMode=motionMode, ExitFx=exitFx, MidFx=midFx, MidTarget=midTarget, MidTime=midTime,
                    SubFx=subFx, SubFrom=subFrom, SubSwapTime=subSwapTime, InterFx=interFx,
                    MacroFx=macroFx, TransitionFx=transitionFx,
                    BgmBpm = GetDouble(m, "bpm", rootBpm), BgmOffset = GetDouble(m, "beat_offset", rootBeatOffset),
                    RhythmStyle = GetString(m, "rhythm_style", rootRhythm).Trim().ToLowerInvariant(),
                    ParticleTheme = evtParticleTheme, ParticleDensity = evtParticleDensity,
                    Theme=GetTheme(theme), CustomY=evtY, TiltDeg=tiltDeg, OffX=offX, OffY=offY, HighlightWord=hlWord,
                    ZhCues=ParseCueList(m,"cues",start,end),
                    JpCues=ParseCueList(m,"jp_cues",start,end)
                };

                // Default horizontal line positions. The Japanese line sits 14 scaled units down.
                // The Chinese line sits at 64 for crest_foil and 58 for other styles, and both
                // include the vertical offset.
                double margin=48*resScale, lineJp=14*resScale+offY, lineZh=(artStyle=="crest_foil"?64:58)*resScale+offY;
                // Bottom baselines measured up from the frame edge. At 720 lines with no offset,
                // the Japanese line is at 596 and the Chinese line at 644.
                double lineBtmJp=H-124*resScale+offY, lineBtmZh=H-76*resScale+offY;

                // Credit badges are small left-aligned labels at the top left, with fixed scaled
                // sizes of 22 and 15. They ignore size_zh/size_jp, highlights, cues and
                // separation.
                if (anchor=="credit_badge") {
                    double badgeZhSz = 22*resScale;
                    double badgeJpSz = 15*resScale;
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,badgeZhSz,fontWeightZh,false,"left",48*resScale+offX,24*resScale+offY,1*resScale,"",false,rng,resScale,isPoetic,null,false);
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,badgeJpSz,fontWeightJp,false,"left",50*resScale+offX,56*resScale+offY,0.8*resScale,"",false,rng,resScale,isPoetic,null,false);
                } else if (anchor=="center_slogan") {
                    // Slogans use "size_zh" if set, and otherwise the slogan size rather than the
                    // normal Chinese size.
                    double spSz=GetDouble(m,"size_zh",rootSizeSlogan);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,spSz,fontWeightZh,false,"center",W/2.0+offX,evtY+offY,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                    if (!string.IsNullOrEmpty(jp)) {
                        // The Japanese line is placed above the slogan by 1.95 times its own size,
                        // and only when Japanese text exists. With size 22, it sits 42.9 units
                        // higher.
                        evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"center",W/2.0+offX,evtY+offY-sizeJpEvt*1.95,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    }
                } else if (anchor=="vertical_right") {
                    // Vertical layout shrinks Chinese to 88% and Japanese to 96% of the horizontal
                    // sizes. On the right, Japanese takes the outer column at W−56 and Chinese the
                    // inner column at W−126, 12 units lower.
                    double lSzZh=sizeZhEvt*0.88, lSzJp=sizeJpEvt*0.96;
                    double xCenter=W-56*resScale+offX;
                    double xClear =W-126*resScale+offX;
                    double yBase=margin+offY;
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,lSzJp,fontWeightJp,true,"top",xCenter,yBase,3.2*resScale,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,lSzZh,fontWeightZh,true,"top",xClear,yBase+12*resScale,5*resScale,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="vertical_left") {
                    // The mirror of vertical_right, but Chinese takes the outer column at x 48 and
                    // Japanese the inner one at 118.
                    double lSzZh=sizeZhEvt*0.88, lSzJp=sizeJpEvt*0.96;
                    double xCenter=48*resScale+offX;
                    double xClear =118*resScale+offX;
                    double yBase=48*resScale+offY;
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,lSzZh,fontWeightZh,true,"top",xCenter,yBase,5*resScale,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,lSzJp,fontWeightJp,true,"top",xClear,yBase+12*resScale,3.2*resScale,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                } else if (anchor=="top_left") {
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"left",margin+offX,lineJp,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"left",margin+offX,lineZh,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="top_right") {
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"right",W-margin+offX,lineJp,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"right",W-margin+offX,lineZh,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="bottom_left") {
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"left",margin+offX,lineBtmJp,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"left",margin+offX,lineBtmZh,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="bottom_right") {
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"right",W-margin+offX,lineBtmJp,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"right",W-margin+offX,lineBtmZh,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="bottom_center") {
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"center",W/2.0+offX,lineBtmJp,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"center",W/2.0+offX,lineBtmZh,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="split_diag") {
                    // The split anchors put Japanese near the top at y 20 and Chinese near the
                    // bottom at H−74. Only the Chinese line gets offX, and the top line's y
                    // includes no offY.
                    double diagY =20*resScale, diagY2=H-74*resScale+offY;
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"left",margin,diagY,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"right",W-margin+offX,diagY2,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="split_diag_alt") {
                    double diagY =20*resScale, diagY2=H-74*resScale+offY;
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"right",W-margin,diagY,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"left",margin+offX,diagY2,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="split_left") {
                    double diagY =20*resScale, diagY2=H-74*resScale+offY;
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"left",margin,diagY,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"left",margin+offX,diagY2,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else if (anchor=="split_right") {
                    double diagY =20*resScale, diagY2=H-74*resScale+offY;
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"right",W-margin,diagY,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"right",W-margin+offX,diagY2,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                } else {
                    evt.JpLine=CompileTextLine(jp,fontJpEvt,sizeJpEvt,fontWeightJp,false,"center",W/2.0+offX,lineJp,trackingJp,"",forceSepDiff,rng,resScale,isPoetic,evt.JpCues,false);
                    evt.ZhLine=CompileTextLine(zh,fontZhEvt,sizeZhEvt,fontWeightZh,false,"center",W/2.0+offX,lineZh,trackingZh,hlWord,forceSepAll,rng,resScale,isPoetic,evt.ZhCues,allowSmoke);
                }

                // Sub geometry is built from the finished Chinese line, so it must run after the
                // anchor branches have assigned ZhLine.
                if (!string.IsNullOrEmpty(evt.SubFx) && evt.ZhLine != null)
                {
                    AttachSubGeoms(evt, evt.ZhLine, fontZhEvt, fontWeightZh, evt.ZhLine.FontSize);
                }

                // The box starts inverted (min at W,H and max at 0) and grows to cover the lines.
                // For split anchors, the Japanese line is left out because it sits at the opposite
                // edge. Bounds serve as the tilt pivot and the pixel-pass region.
                double minX=W,minY=H,maxX=0,maxY=0;
                if (evt.JpLine!=null && !anchor.StartsWith("split_")) { minX=Math.Min(minX,evt.JpLine.StartX); minY=Math.Min(minY,evt.JpLine.BaseY); maxX=Math.Max(maxX,evt.JpLine.StartX+evt.JpLine.TotalWidth); maxY=Math.Max(maxY,evt.JpLine.BaseY+evt.JpLine.TotalHeight); }
                if (evt.ZhLine!=null) { minX=Math.Min(minX,evt.ZhLine.StartX); minY=Math.Min(minY,evt.ZhLine.BaseY); maxX=Math.Max(maxX,evt.ZhLine.StartX+evt.ZhLine.TotalWidth); maxY=Math.Max(maxY,evt.ZhLine.BaseY+evt.ZhLine.TotalHeight); }
                // When no line added a positive area, the whole frame is used as the bounds.
                evt.Bounds=(maxX>minX&&maxY>minY)?new Rect(minX,minY,maxX-minX,maxY-minY):new Rect(0,0,W,H);

                // Cinema styles get no particles here. Otherwise one kind is picked in this order:
                // 22 slash sparks for blade_split, then 24 petals, then 24 pop shapes, then 18
                // stars. Four presets get no ambient particles at all.
                if (!isCinema) {
                    if (fx=="blade_split") evt.SlashSparks=MakeParticles(rng,22,"slash");
                    else if (fx=="petal_bloom" || fx=="magic_circle_bloom" || (isPoetic && fx != "sakura_reassemble")) evt.AmbientParticles=MakeParticles(rng,24,"petal");
                    else if (artStyle=="pop_sticker" || fx=="jelly_wave" || fx=="pop_bounce_spin" || fx=="prism_chromatic") evt.AmbientParticles=MakeParticles(rng,24,"pop");
                    else if (fx!="sakura_reassemble" && fx!="crest_reveal" && fx!="feather_drift_ascend" && fx!="astral_lightning_arc") evt.AmbientParticles=MakeParticles(rng,18,"star");
                }

                compiled.Add(evt);
            }

            // The defaults give about 29.97 fps. For the default 96.048 s, 96.048 × 30000 / 1001 ≈
            // 2878.56 frames, which ceils to 2879. At least one frame is always produced.
            double fps=fpsNum/fpsDen;
            int frameCount=Math.Max(1,(int)Math.Ceiling(durOverride*fps));
            // Four bytes per Pbgra32 pixel. With 1280×720, a row is 5120 bytes and a frame is
            // 3,686,400 bytes.
            int stride=W*4;

            // frameBuf receives each rendered frame and is what gets written or registered.
            // scratchBuf is shared temporary space for the pixel passes. transBuf is never
            // written, so it stays all zero bytes, which in premultiplied BGRA is a fully
            // transparent frame.
            var frameBuf=new byte[stride*H];
            var scratchBuf=new byte[stride*H];
            var transBuf=new byte[stride*H];
            
            // At 96 DPI, one WPF device-independent unit equals one pixel, so the layout
            // coordinates above map directly to buffer pixels.
            var rtb=new RenderTargetBitmap(W,H,96,96,PixelFormats.Pbgra32);
            // The effects are created once, scaled by resScale and frozen, then reused by every
            // frame's visuals.
            var sepBlurFx=new BlurEffect{Radius=7.5*resScale,KernelType=KernelType.Gaussian}; sepBlurFx.Freeze();
            var blurFx=new BlurEffect{Radius=12.5*resScale,KernelType=KernelType.Gaussian}; blurFx.Freeze();
            var dropShadowFx=new DropShadowEffect{Color=Color.FromRgb(4,10,28),BlurRadius=6*resScale,ShadowDepth=2*resScale,Direction=290,Opacity=0.78}; dropShadowFx.Freeze();
            var cinemaShadowFx=new DropShadowEffect{Color=Color.FromRgb(6,8,16),BlurRadius=9*resScale,ShadowDepth=1.6*resScale,Direction=270,Opacity=0.54}; cinemaShadowFx.Freeze();
            var airyShadowFx=new DropShadowEffect{Color=Color.FromRgb(24,48,82),BlurRadius=5.5*resScale,ShadowDepth=1.1*resScale,Direction=270,Opacity=0.28}; airyShadowFx.Freeze();

            // Each call overwrites frameBuf with the frame at time t in seconds. Callers read the
            // buffer afterwards, so calls must not overlap.
            Action<double> renderFrameTo=(double t)=>{
                rtb.Clear();
                // Eight layers: a soft-blurred ink layer, a heavier-blurred echo layer, an
                // unblurred echo layer, three main layers with different drop shadows, an
                // unshadowed main layer for dark-ink themes, and a top overlay.
                var darkInkVis=new DrawingVisual{Effect=sepBlurFx};
                var echoDarkVis=new DrawingVisual{Effect=blurFx};
                var plusEchoVis=new DrawingVisual();
                var plusMainVis=new DrawingVisual();
                var darkMainVis=new DrawingVisual{Effect=dropShadowFx};
                var cinemaMainVis=new DrawingVisual{Effect=cinemaShadowFx};
                var airyMainVis=new DrawingVisual{Effect=airyShadowFx};
                var darkMainVis2=new DrawingVisual();
                var shaderEventQueue=new List<CompiledEvent>();

                // A DrawingVisual's content is committed only when its context is closed, so all
                // eight using blocks end before any rtb.Render call.
                using(var dcDarkInk=darkInkVis.RenderOpen())
                using(var dcDarkEcho=echoDarkVis.RenderOpen())
                using(var dcPlusEcho=plusEchoVis.RenderOpen())
                using(var dcPlusMain=plusMainVis.RenderOpen())
                using(var dcDarkMain=darkMainVis.RenderOpen())
                using(var dcCinemaMain=cinemaMainVis.RenderOpen())
                using(var dcAiryMain=airyMainVis.RenderOpen())
                using(var dcDarkMain2=darkMainVis2.RenderOpen()) {
                    foreach(var evt in compiled) {
                        // Start and end are both inclusive, which matches the activity test in the
                        // output loop.
                        if(t<evt.Start||t>evt.End) continue;
                        double sinceStart=t-evt.Start, total=evt.End-evt.Start, left=evt.End-t;

                        DrawingContext dcMain;
                        // A dark-ink theme takes precedence over the art style and draws without a
                        // shadow. airy_halo, cinema_pure and wafu_ink_minimal get their own
                        // shadows, and the rest use the default shadow.
                        if (evt.Theme.IsDarkInk) dcMain=dcDarkMain2;
                        else if (evt.ArtStyle=="airy_halo") dcMain=dcAiryMain;
                        else if (evt.ArtStyle=="cinema_pure" || evt.ArtStyle=="wafu_ink_minimal") dcMain=dcCinemaMain;
                        else dcMain=dcDarkMain;

                        bool hasTilt=Math.Abs(evt.TiltDeg)>0.05;
                        // One RotateTransform about the bounds centre is pushed on five contexts.
                        // Each push is popped below in the same event, so rotation never leaks
                        // into the next event.
                        if (hasTilt) {
                            double cx=evt.Bounds.Left+evt.Bounds.Width*0.5;
                            double cy=evt.Bounds.Top+evt.Bounds.Height*0.5;
                            var trans=new RotateTransform(evt.TiltDeg, cx, cy);
                            dcDarkInk.PushTransform(trans);
                            dcDarkEcho.PushTransform(trans);
                            dcPlusEcho.PushTransform(trans);
                            dcPlusMain.PushTransform(trans);
                            dcMain.PushTransform(trans);
                        }

                        // Within each layer, decoration and particles are drawn first, then the
                        // Japanese line, then the Chinese line.
                        RenderDecorAndParticles(dcDarkEcho,dcMain,dcPlusEcho,dcPlusMain,evt,W,H,resScale,sinceStart,total,left);
                        if (evt.JpLine!=null) RenderLinePass(dcDarkInk,dcDarkEcho,dcMain,evt,evt.JpLine,true,resScale,sinceStart,total,left);
                        if (evt.ZhLine!=null) RenderLinePass(dcDarkInk,dcDarkEcho,dcMain,evt,evt.ZhLine,false,resScale,sinceStart,total,left);

                        if (hasTilt) {
                            dcDarkInk.Pop();
                            dcDarkEcho.Pop();
                            dcPlusEcho.Pop();
                            dcPlusMain.Pop();
                            dcMain.Pop();
                        }
                        // Only presets in this list get a pixel pass after flattening. The event
                        // is queued here because the pass needs the finished pixels.
                        if(evt.Preset=="water_ripple" || evt.Preset=="liquid_ink_dissolve" || evt.Preset=="ember_burn_paper" || evt.Preset=="mosaic_pixelize"
                           || evt.Preset=="radial_zoom_blur" || evt.Preset=="calligraphy_dry_brush" || evt.Preset=="liquid_mercury_chrome"
                           || evt.Preset=="hologram_scanline_glitch" || evt.Preset=="halftone_manga_pop" || evt.Preset=="frost_crystal_freeze"
                           || evt.Preset=="caustic_water_light" || evt.Preset=="heat_mirage_rise" || evt.Preset=="glass_lens_sweep"
                           || evt.Preset=="shockwave_pulse_ring" || evt.Preset=="melting_drip_ink" || evt.Preset=="risograph_ink_misprint"
                           || evt.Preset=="vhs_tape_tracking" || evt.Preset=="slit_scan_warp" || evt.Preset=="film_burn_lightleak"
                           || evt.Preset=="frosted_glass_refract") {
                            shaderEventQueue.Add(evt);
                        }
                    }
                }
                // The order is back to front: blurred ink, blurred echo, plain echo, the four main
                // layers, and the overlay last on top.
                rtb.Render(darkInkVis);
                rtb.Render(echoDarkVis);
                rtb.Render(plusEchoVis);
                rtb.Render(darkMainVis);
                rtb.Render(cinemaMainVis);
                rtb.Render(airyMainVis);
                rtb.Render(darkMainVis2);
                rtb.Render(plusMainVis);

                // The flattened frame is copied into the buffer the pixel passes modify in place.
                rtb.CopyPixels(frameBuf,stride,0);

                // Pixel passes run in timeline order, so a later event's pass sees earlier passes'
                // output. Each receives time since start, and some also receive length, fades and
                // bounds.
                foreach(var evt in shaderEventQueue) {
                    double sinceStart=t-evt.Start, total=evt.End-evt.Start;
                    if (evt.Preset=="water_ripple") ApplyWaterRippleShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,total,evt.FadeIn,evt.FadeOut,resScale);
                    else if (evt.Preset=="ember_burn_paper") ApplyEmberBurnShader(frameBuf,W,H,evt.Bounds,evt.ZhCues,sinceStart,total,evt.FadeIn,evt.FadeOut,resScale);
                    else if (evt.Preset=="liquid_ink_dissolve") ApplyInkDissolveShader(frameBuf,W,H,evt.Bounds,sinceStart,total,evt.FadeIn,evt.FadeOut,evt.Theme.PeakColor,resScale);
                    else if (evt.Preset=="mosaic_pixelize") ApplyMosaicShader(frameBuf,W,H,evt.Bounds,sinceStart,total,evt.FadeIn,evt.FadeOut,resScale);
                    else if (evt.Preset=="radial_zoom_blur") ApplyDefocusRackShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,total,evt.FadeIn,evt.FadeOut,resScale);
                    else if (evt.Preset=="calligraphy_dry_brush") ApplyDryBrushShader(frameBuf,W,H,evt.Bounds,sinceStart,total,evt.FadeIn,evt.FadeOut,resScale);
                    else if (evt.Preset=="liquid_mercury_chrome") ApplyLiquidChromeShader(frameBuf,W,H,evt.Bounds,sinceStart,resScale);
                    else if (evt.Preset=="hologram_scanline_glitch") ApplyHologramScanlineShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,resScale);
                    else if (evt.Preset=="halftone_manga_pop") ApplyHalftoneMangaShader(frameBuf,W,H,evt.Bounds,resScale);
                    else if (evt.Preset=="frost_crystal_freeze") ApplyFrostFreezeShader(frameBuf,W,H,evt.Bounds,sinceStart,total,evt.FadeIn,resScale);
                    else if (evt.Preset=="caustic_water_light") ApplyCausticLightShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,resScale);
                    else if (evt.Preset=="heat_mirage_rise") ApplyHeatMirageShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,resScale);
                    else if (evt.Preset=="glass_lens_sweep") ApplyGlassLensShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,total,resScale);
                    else if (evt.Preset=="shockwave_pulse_ring") ApplyShockwaveShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,resScale);
                    else if (evt.Preset=="melting_drip_ink") ApplyMeltingDripShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,total,evt.FadeOut,resScale);
                    else if (evt.Preset=="risograph_ink_misprint") ApplyRisographShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,resScale);
                    else if (evt.Preset=="vhs_tape_tracking") ApplyVhsTrackingShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,resScale);
                    else if (evt.Preset=="slit_scan_warp") ApplySlitScanShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,total,evt.FadeIn,evt.FadeOut,resScale);
                    else if (evt.Preset=="film_burn_lightleak") ApplyFilmBurnShader(frameBuf,W,H,evt.Bounds,sinceStart,total,resScale);
                    else if (evt.Preset=="frosted_glass_refract") ApplyFrostedGlassShader(frameBuf,scratchBuf,W,H,evt.Bounds,sinceStart,resScale);
                }
            };

            // In live mode, the closure, the shared frameBuf and the compiled events are handed
            // over, and rendering happens later under the caller's control.
            if (live != null) { live.Register(clipId, renderFrameTo, frameBuf, compiled); return 0; }

            if (!string.IsNullOrEmpty(dumpPng)) {
                // A negative --dump-time, including its -1 default, falls back to --ss.
                double tDump=dumpTime>=0?dumpTime:ss;
                renderFrameTo(tDump);
                // The PNG is encoded from a bitmap created over frameBuf with the same stride.
                var bmpSrc=BitmapSource.Create(W,H,96d,96d,PixelFormats.Pbgra32,null,frameBuf,stride);
                var enc=new PngBitmapEncoder(); enc.Frames.Add(BitmapFrame.Create(bmpSrc));
                // FileMode.Create replaces any existing file at the path.
                using(var fs=File.Open(dumpPng,FileMode.Create)) enc.Save(fs);
                Console.Error.WriteLine("[OK] Dumped single DORVOLIN frame t="+tDump.ToString("F2",CultureInfo.InvariantCulture)+" -> "+dumpPng);
                return 0;
            }

            using(var stdout=Console.OpenStandardOutput()) {
                try {
                    for(int fi=0;fi<frameCount;fi++){
                        // Frame times start at --ss. At 29.97 fps, frame 30 is ss + 1.001 s.
                        double t=ss+fi/fps;
                        // Frames with no active event skip rendering and write the transparent
                        // buffer. Every frame still writes exactly stride × H bytes, so a reader
                        // can split the stream by size.
                        bool hasText=false; for(int ci=0;ci<compiled.Count;ci++){if(t>=compiled[ci].Start&&t<=compiled[ci].End){hasText=true;break;}}
                        if(!hasText) stdout.Write(transBuf,0,transBuf.Length);
                        else { renderFrameTo(t); stdout.Write(frameBuf,0,frameBuf.Length); }
                        // A full collection is forced at frames 240, 480 and so on.
                        if(fi>0 && fi%240==0) GC.Collect();
                    }
                    stdout.Flush();
                } catch(IOException) { }
            }
            return 0;
        }
    }
}
