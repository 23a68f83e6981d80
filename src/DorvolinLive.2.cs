using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Collections.Generic;
using System.Windows;
using System.Web.Script.Serialization;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;
using PixelFormats = System.Windows.Media.PixelFormats;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        // Scramble 后备字池缓存
        private static readonly Dictionary<int, List<Geometry>> ScramblePoolCache = new Dictionary<int, List<Geometry>>();
        private static readonly string[] ScrambleChars = {
            "0","1","X","A","F","#","Ψ","Ω","Δ","Ξ","カ","タ","ナ","ハ","マ","░","▓","┼","╬","+"};

        // 每字符聚合状态
        private struct GlyphAnimState
        {
            public double Opacity;
            public double Dx;
            public double Dy;
            public double RotZ;
            public double ScaleX;
            public double ScaleY;
            public double SkewX;
            public double SkewY;
            public double SliceSep;     // Slice/Stamp: 横纹撕开偏移
            public double StrokeWrite;  // StrokeGlow: 笔画擦除蒙版
            public double KaraLit;      // Karaoke: 点亮进度
            public double KaraHit;      // Karaoke: 逐字拍击增益
            public double GlintPos;     // Refract: 高光扫描位置
            public double CurtainProg;  // Reveal: 幕布掀开进度
            public double PrismOffset;  // Prism: 棱镜偏移
            public double MirrorFoldY;  // Mirror: 水面折叠
            public double ImpactRingProg; // Impact: 冲击环进度
            public double ImpactX;      // Impact: 冲击点位置
            public double ImpactY;
            public double ReassembleIn; // Fracture: 入场归位分量
            public double ReassembleOut;// Fracture: 出场复裂分量
            public double EchoStrength; // Echo: 尾像强度
            public double EchoDx;
            public double EchoDy;
            public double SpotlightMul; // Spotlight: 整句亮度包络
            public double ShatterProg;  // Shatter: 碎裂进度
            public double PivotYFrac;   // Shatter: 轴心高度比例
            public double DiagBlindProg;// DiagBlind: 对角百叶进度
            public double SplitFlapFold;// SplitFlap: 翻板褶痕
            public double StrokeFillDelay;// Stroke: 填充延迟
            public double RadicalProg;  // Radical: 偏旁进度
            public int ScrambleIdx;     // RollingNumber/BitFlip: 乱码字形索引
            public double InterlaceProg;// Interlace: 隔行进度
            public double IrisProg;     // Iris: 圆形开孔
            public double InkBlotProg;  // InkBlot: 墨水扩散
            public double MorphCoreProg;// Morph: 字形轮廓融化
            public double ExtrudeDepth;  // 3DExtrude: 厚度
            public double BubbleProg;    // Bubble: 水泡进度
            public double GhostScale;
            public double GhostOpacity;
            public double DefocusSpread;
            public double MaskSlideProg;
            public double KatanaCleaveProg;
            public double CrystalFacetProg;
            public double PrismSliceProg;
            public double SlitIrisProg;
            public double GratingInterlaceProg;
            public double RainbowGratingProg;
            public double GratingShutterProg;
            public double RainbowSheenOp;
            public double HexCrystalProg;
            public double FrostThawProg;
            public double TwinkleGlintOp;
            public double InnerSheenBoost;
            public double FlutedGlassProg;
            public double WireFillProg;
            public double AnamorphicOvalDefocus;
            public double LuxuryRadicalProg;
            public double ChiaroscuroProg;
            public double AnamorphicStreakOp;
            public double MidWireFlash;
            public double MidContourEcho;
            public bool SubShowAlt;
            public double SubMorphT;
            public double MidEnergy;   // 闪烁能量(0-1)
        }

    }

    sealed unsafe class LiveBridge{
        /// <summary>
        /// Tiles are 16×16. 1920/16 gives 120 columns, and 1080/16 rounds up to 68 rows, where the
        /// top row covers only 8 image rows.
        /// </summary>
        const int W=1920,H=1080,FramesAhead=108,Slots=128,SlotSize=1048576,Header=4096;
        const uint Magic=0x4B46584C;
        byte* view;Process game;
        readonly Clip[]clips=new Clip[3];
        readonly byte[]packet=new byte[SlotSize-16];
        /// <summary>
        /// Holds one entry per alpha and channel value, 256×256.
        /// </summary>
        readonly byte[]straight=new byte[64*1024];
        readonly int[]cells=new int[120*68];

        public void Register(int id,Action<double>render,byte[]bgra,List<CompiledEvent>events){
            // The id indexes clips, so only 0 to 2 are valid.
            Clip clip=new Clip{Count=id==1?3247:8221,Render=render,Buffer=bgra};
            clip.Active=new bool[clip.Count];
            foreach(CompiledEvent e in events){
                // Frames run at 30 fps, so Start 1.01 and End 2.0 mark frames 31 through 60.
                for(int f=Math.Max(0,(int)Math.Ceiling(e.Start*30));f<clip.Count&&f/30.0<=e.End;f++)clip.Active[f]=true;
            }
            clips[id]=clip;
        }

        int MakePacket(Clip clip,int frame){
            int used=0;
            // Inactive frames skip rendering and yield a 24-byte header with no tiles.
            if(clip.Active[frame]){
                clip.Render(frame/30.0);
                fixed(byte*b=clip.Buffer){uint*p=(uint*)b;
                    for(int br=0;br<68;br++)for(int col=0;col<120;col++){
                        int n=0;
                        // Scans the tile's rows from its bottom upward and stops at the first row
                        // with any nonzero alpha, so n<16 means the tile has a visible pixel.
                        for(int y=1079-br*16;n<16&&y-n>=0;n++){uint*r=p+(y-n)*W+col*16;uint a=0;for(int x=0;x<16;x++)a|=r[x];if((a&0xFF000000)!=0)break;}
                        // The top tile row ends at y=0, so a scan that runs past it must not count
                        // the tile as visible.
                        if(n<16&&1079-br*16-n>=0)cells[used++]=br*120+col;
                    }
                }
            }
            // The layout is a 24-byte header, then 8 bytes per tile entry, then 1024 bytes
            // (16×16×4) per tile. A return of 0 means the packet would not fit.
            int pixels=24+used*8,size=pixels+used*1024;if(size>packet.Length)return 0;
            fixed(byte*pk=packet,buf=clip.Buffer,s=straight){
                uint*h=(uint*)pk;*h=0x80000001u;h[1]=0;h[2]=24;h[3]=(uint)pixels;h[4]=0;h[5]=(uint)used;
                for(int i=0;i<used;i++){
                    // The low 16 bits hold the tile index, at most 8159. The second word gives the
                    // tile's block position in the pixel data.
                    int c=cells[i];h[6+i*2]=(uint)(c|(255<<16));h[7+i*2]=(uint)i;
                    // Tiles are stored bottom-up. sy is the tile's bottom image row, and tile row
                    // 0 maps to it.
                    byte*t=pk+pixels+i*1024;int sy=1079-c/120*16,sx=c%120*16;
                    for(int y=0;y<16;y++){
                        // Rows above the image are zero-filled, 16 pixels × 4 bytes each.
                        if(sy-y<0){for(int x=0;x<64;x++)*t++=0;continue;}
                        byte*q=buf+(sy-y)*W*4+sx*4;
                        // Source pixels are BGRA. Each tile pixel is written as R, G, B, A, and
                        // every colour channel is looked up in straight at alpha<<8|value.
                        for(int x=0;x<16;x++,q+=4){int o=q[3]<<8;*t++=s[o|q[2]];*t++=s[o|q[1]];*t++=s[o|*q];*t++=q[3];}
                    }
                }
            }
            return size;
        }

        sealed class Clip{
            public int Count;public byte[]Buffer;public Action<double>Render;public bool[]Active;
        }
    }

}
