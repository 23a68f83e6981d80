using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Threading;
using GalgameDorvolin;
using Xunit;

public class LiveBridgeTests
{
    const int Header = 4096, SlotSize = 1048576, Slots = 128;

    // Serves bridge to a child process standing for the game, plays clip 0 from frame, and hands
    // each wanted frame's packet to check.
    static void Play(LiveBridge bridge, int frame, int[] wanted, Action<int, byte[]> check)
    {
        Process game = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
        int rc = -1;
        Thread serve = new Thread(() => rc = bridge.Serve(game.Id));
        serve.Start();
        try
        {
            MemoryMappedFile map = null;
            for (int i = 0; map == null && i < 500; i++)
            {
                try { map = MemoryMappedFile.OpenExisting("LiveBridge" + game.Id); }
                catch (System.IO.IOException) { Thread.Sleep(10); }
            }
            Assert.NotNull(map);
            using (map)
            using (MemoryMappedViewAccessor v = map.CreateViewAccessor())
            {
                Assert.True(SpinWait.SpinUntil(() => v.ReadUInt32(0) == 0x4B46584C, 5000));
                Assert.Equal(-1, v.ReadInt32(4));
                v.Write(8, frame);
                v.Write(4, 0);
                foreach (int f in wanted)
                {
                    long s = Header + (long)(f % Slots) * SlotSize;
                    Assert.True(SpinWait.SpinUntil(() => v.ReadInt32(s) == 0 && v.ReadInt32(s + 4) == f, 10000));
                    byte[] packet = new byte[v.ReadInt32(s + 8)];
                    v.ReadArray(s + 16, packet, 0, packet.Length);
                    check(f, packet);
                }
            }
        }
        finally
        {
            game.Kill();
            Assert.True(serve.Join(10000));
        }
        Assert.Equal(0, rc);
    }

    static byte[] Register(LiveBridge bridge, Action<byte[], double> paint)
    {
        byte[] buf = new byte[1920 * 1080 * 4];
        List<CompiledEvent> events = new List<CompiledEvent> { new CompiledEvent { Start = 1, End = 2 } };
        bridge.Register(0, t => { Array.Clear(buf, 0, buf.Length); paint(buf, t); }, buf, events);
        return buf;
    }

    static void Pixel(byte[] buf, int x, int y, byte b, byte g, byte r, byte a)
    {
        int i = (y * 1920 + x) * 4;
        buf[i] = b; buf[i + 1] = g; buf[i + 2] = r; buf[i + 3] = a;
    }

    [Fact]
    public void LiveServesStraightAlphaTilesForPlayingFrames()
    {
        LiveBridge bridge = new LiveBridge();
        // One premultiplied pixel at x 100 in the bottom image row: tile row 0, column 6.
        Register(bridge, (buf, t) => Pixel(buf, 100, 1079, 128, 32, 64, 128));
        Play(bridge, 0, new[] { 0, 30 }, (f, p) =>
        {
            if (f == 0)
            {
                // Frame 0 comes before the event: a header-only packet.
                Assert.Equal(24, p.Length);
                Assert.Equal(0, BitConverter.ToInt32(p, 20));
                return;
            }
            Assert.Equal(24 + 8 + 1024, p.Length);
            Assert.Equal(1, BitConverter.ToInt32(p, 20));
            Assert.Equal(6, BitConverter.ToInt32(p, 24) & 0xFFFF);
            int px = 32 + 4 * 4;
            Assert.Equal(new byte[] { 128, 64, 255, 128 }, new[] { p[px], p[px + 1], p[px + 2], p[px + 3] });
        });
    }

    [Fact]
    public void PacketRules()
    {
        LiveBridge bridge = new LiveBridge();
        Register(bridge, (buf, t) =>
        {
            // Frame 30: one pixel in the top image row. Frame 31: every pixel opaque.
            if (Math.Round(t * 30) == 30) Pixel(buf, 3, 0, 255, 255, 255, 255);
            else for (int i = 3; i < buf.Length; i += 4) buf[i] = 255;
        });
        Play(bridge, 30, new[] { 30, 31 }, (f, p) =>
        {
            if (f == 31)
            {
                // 8160 tiles would not fit in a slot: the packet is empty.
                Assert.Empty(p);
                return;
            }
            // Only the tile holding the pixel counts in the top, partial tile row; its empty
            // neighbours there do not.
            Assert.Equal(1, BitConverter.ToInt32(p, 20));
            Assert.Equal(67 * 120, BitConverter.ToInt32(p, 24) & 0xFFFF);
            // Image row 0 is tile row 7; rows 8 to 15 lie above the image and stay zero.
            int row7 = 32 + 7 * 64;
            Assert.Equal(new byte[] { 255, 255, 255, 255 }, new[] { p[row7 + 12], p[row7 + 13], p[row7 + 14], p[row7 + 15] });
            for (int i = 32 + 8 * 64; i < p.Length; i++) Assert.Equal(0, p[i]);
        });
    }
}
