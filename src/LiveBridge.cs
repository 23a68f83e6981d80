/*
 * Renders up to three clips frame by frame and streams them to a running game through a named
 * shared-memory ring of slots. Run loads each clip spec through Program.RunMain, which receives
 * the bridge and clip id. Serve then polls the header for the clip and frame the game shows, and
 * fills the next missing slot in the look-ahead window. MakePacket keeps only 16-pixel tiles with
 * nonzero alpha and stores their colours un-premultiplied. A clip id that Register never filled
 * stays null and is skipped.
 */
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

namespace GalgameDorvolin
{
    sealed unsafe class LiveBridge{
        /// <summary>
        /// Frames are cut into 16-pixel tiles, 120 across and 68 down; the last tile row covers
        /// only 8 pixel rows.
        /// </summary>
        const int W=1920,H=1080,FramesAhead=108,Slots=128,SlotSize=1048576,Header=4096;
        const uint Magic=0x4B46584C;
        byte* view;Process game;
        readonly Clip[]clips=new Clip[3];
        /// <summary>
        /// A slot minus its four header ints, so a finished packet fits behind them.
        /// </summary>
        readonly byte[]packet=new byte[SlotSize-16];
        readonly byte[]straight=new byte[64*1024];
        /// <summary>
        /// Indices br·120+col of the tiles kept for the current frame, filled in order.
        /// </summary>
        readonly int[]cells=new int[120*68];

        public LiveBridge(){
            // straight[a<<8|v] is v·255/a rounded and capped at 255; alpha 0 rows stay 0.
            for(int a=1;a<256;a++)for(int v=0;v<256;v++)straight[a<<8|v]=(byte)Math.Min(255,(v*255+a/2)/a);
        }

        /// <summary>
        /// Loads clip0.json to clip2.json from the executable's folder as clips 0 to 2, then
        /// serves the game with process id pid until it exits.
        /// </summary>
        public static int Run(int pid){
            LiveBridge bridge=new LiveBridge();string dir=AppDomain.CurrentDomain.BaseDirectory;
            // The first nonzero return code stops loading and is returned without serving.
            for(int id=0;id<3;id++){int rc=Program.RunMain(new[]{"--spec",System.IO.Path.Combine(dir,"clip"+id+".json")},bridge,id);if(rc!=0)return rc;}
            return bridge.Serve(pid);
        }

        /// <summary>
        /// Header ints: 0 Magic, 4 the clip the game plays (game-written, -1 at start), 8 the
        /// frame it shows (game-written). Slot k starts at Header+k·SlotSize with ints clip,
        /// frame, size, 0, then the packet; frame f goes to slot f%Slots, and the frame is
        /// written last so a slot whose clip and frame match is complete.
        /// </summary>
        internal int Serve(int pid){
            game=Process.GetProcessById(pid);
            using(MemoryMappedFile map=MemoryMappedFile.CreateNew("LiveBridge"+pid,Header+(long)Slots*SlotSize))
            using(MemoryMappedViewAccessor acc=map.CreateViewAccessor()){
                SafeMemoryMappedViewHandle mh=acc.SafeMemoryMappedViewHandle;
                mh.AcquirePointer(ref view);
                try{
                    int*hd=(int*)view;
                    // Every slot starts with frame -1, so no slot matches before it is written.
                    for(int k=0;k<Slots;k++)((int*)(view+Header+k*SlotSize))[1]=-1;
                    // Magic goes in last, after the barrier, so once the game sees it the header
                    // and slots are already initialized.
                    hd[1]=-1;System.Threading.Thread.MemoryBarrier();*(uint*)view=Magic;
                    while(!game.HasExited){
                        // A negative shown frame counts as 0, and an id outside 0 to 2 serves
                        // nothing.
                        int id=hd[1],cur=Math.Max(0,hd[2]);bool busy=false;
                        Clip clip=id>=0&&id<3?clips[id]:null;
                        // FramesAhead < Slots, so the slots the game may still read stay untouched.
                        if(clip!=null)for(int f=cur;f<=cur+FramesAhead&&f<clip.Count;f++){
                            int*s=(int*)(view+Header+(long)(f%Slots)*SlotSize);
                            if(s[0]==id&&s[1]==f)continue;
                            // The frame is invalidated before the copy, so a half-written slot
                            // never looks complete.
                            s[1]=-1;System.Threading.Thread.MemoryBarrier();
                            int n=MakePacket(clip,f);
                            fixed(byte*pk=packet)Buffer.MemoryCopy(pk,s+4,SlotSize-16,n);
                            s[0]=id;s[2]=n;System.Threading.Thread.MemoryBarrier();s[1]=f;
                            // Only one slot is filled per pass, so the game's clip and frame are
                            // reread after each.
                            busy=true;break;
                        }
                        if(!busy)System.Threading.Thread.Sleep(1);
                    }
                }finally{mh.ReleasePointer();view=null;}
            }
            return 0;
        }

        public void Register(int id,Action<double>render,byte[]bgra,List<CompiledEvent>events){
            Clip clip=new Clip{Count=id==1?3247:8221,Render=render,Buffer=bgra};
            clip.Active=new bool[clip.Count];
            foreach(CompiledEvent e in events){
                // Marks the frames whose time f/30 lies in [Start, End]; Start 1.5 and End 2 mark
                // frames 45 to 60.
                for(int f=Math.Max(0,(int)Math.Ceiling(e.Start*30));f<clip.Count&&f/30.0<=e.End;f++)clip.Active[f]=true;
            }
            clips[id]=clip;
        }

        int MakePacket(Clip clip,int frame){
            int used=0;
            if(clip.Active[frame]){
                clip.Render(frame/30.0);
                fixed(byte*b=clip.Buffer){uint*p=(uint*)b;
                    for(int br=0;br<68;br++)for(int col=0;col<120;col++){
                        int n=0;
                        // Scans the tile's rows from its bottom upward and stops at the first row
                        // with any nonzero alpha; n reaching 16 means the tile is empty.
                        for(int y=1079-br*16;n<16&&y-n>=0;n++){uint*r=p+(y-n)*W+col*16;uint a=0;for(int x=0;x<16;x++)a|=r[x];if((a&0xFF000000)!=0)break;}
                        // In the top tile row the scan can also end above pixel row 0 (n=8 there),
                        // which the second test rejects.
                        if(n<16&&1079-br*16-n>=0)cells[used++]=br*120+col;
                    }
                }
            }
            // An inactive frame gives a 24-byte header-only packet; at 1032 bytes per tile, more
            // than 1016 tiles overflow and return 0, leaving the slot size 0.
            int pixels=24+used*8,size=pixels+used*1024;if(size>packet.Length)return 0;
            fixed(byte*pk=packet,buf=clip.Buffer,s=straight){
                uint*h=(uint*)pk;*h=0x80000001u;h[1]=0;h[2]=24;h[3]=(uint)pixels;h[4]=0;h[5]=(uint)used;
                for(int i=0;i<used;i++){
                    // Each entry is the cell index with 255 from bit 16 up, then the tile's
                    // position in the pixel data.
                    int c=cells[i];h[6+i*2]=(uint)(c|(255<<16));h[7+i*2]=(uint)i;
                    byte*t=pk+pixels+i*1024;int sy=1079-c/120*16,sx=c%120*16;
                    for(int y=0;y<16;y++){
                        if(sy-y<0){for(int x=0;x<64;x++)*t++=0;continue;}
                        byte*q=buf+(sy-y)*W*4+sx*4;
                        // Output rows run from the tile's bottom upward; bytes 2, 1, 0 are
                        // un-premultiplied through straight (alpha 128 and 64 give 128), then
                        // alpha is copied.
                        for(int x=0;x<16;x++,q+=4){int o=q[3]<<8;*t++=s[o|q[2]];*t++=s[o|q[1]];*t++=s[o|*q];*t++=q[3];}
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Count is the frame total, and Active marks the frames that are rendered; the other
        /// frames yield tile-free packets.
        /// </summary>
        sealed class Clip{
            public int Count;public byte[]Buffer;public Action<double>Render;public bool[]Active;
        }
    }

}
