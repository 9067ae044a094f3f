/*
 * Composites palettized subtitle bitmaps onto planar YUV 4:2:0 frames, creates and sizes the SDL
 * window and renderer over a WinForms PictureBox, fits pictures into the screen at their aspect
 * ratio, and steps through the three-slot picture queue. It also times frames against the master
 * clock and tears playback down. video_open must succeed before any drawing: it fills sdlscreen,
 * sdlRender and screen_width/screen_height, and the other methods share those fields and the
 * VideoState passed as is1. On exit, do_exit runs stream_close first, which joins the read thread
 * and destroys the queue textures, and only then destroys the renderer and the window.
 */
using Zenvitor.Infrastructure.Utility;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zenvitor.Media.FFMpeg
{
    public partial class VideoPlayClass : BaseClass
    {
        //本段copy自ffplay
        #region 拷贝C代码
        void blend_subrect(ref AVPicture dst, ref AVSubtitleRect rect, int imgw, int imgh)
        {
            // pict and cctx are filled only on the overflow path below, and they are released at
            // the end of the method only on that same path.
            AVPicture pict = new AVPicture();
            IntPtr cctx = IntPtr.Zero;
            int wrap;
            int imgwidth = rect.w, imgheight = rect.h;
            // The rectangle reaches past the frame's right or bottom edge; over_subtitle limits
            // the log to its first five occurrences.
            if (rect.w + rect.x > imgw || rect.h + rect.y > imgh)
            {
                if (over_subtitle < 5)
                {
                    Log.E($"blend_subrect subtitle over:x={rect.x} y={rect.y} subwidth={rect.w} subheight={rect.h} framewidth={imgw} frameheight={imgh}");
                    over_subtitle++;
                }

                // Only a dimension larger than the frame is shrunk; one that fits but is badly
                // placed keeps its size and the rectangle is shifted later instead.
                if (rect.w > imgw) imgwidth = imgw;
                if (rect.h > imgh) imgheight = imgh;

                // The scaled copy is a single 8-bit plane, the same layout as the subtitle's index
                // plane in rect.pict.data[0], so the palette lookups below work unchanged on it.
                int result = AVCodecDll.avpicture_alloc(out pict, AVPixelFormat.AV_PIX_FMT_GRAY8, imgwidth, imgheight);
                if (result < 0)
                {
                    Log.E("blend_subrect avpicture_alloc error");
                    return;
                }

                // The scaler takes the full rect.w x rect.h index plane down to imgwidth x
                // imgheight; on any failure the blend is skipped and the frame stays untouched.
                cctx = SwsCale.sws_getContext(rect.w, rect.h, AVPixelFormat.AV_PIX_FMT_GRAY8, imgwidth, imgheight, AVPixelFormat.AV_PIX_FMT_GRAY8, 16, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

                if (cctx == IntPtr.Zero)
                {
                    Log.E("blend_subrect sws_getContext error");
                    return;
                }

                result = SwsCale.sws_scale(cctx, rect.pict.data, rect.pict.linesize,
                           0, rect.h, pict.data, pict.linesize);
                if (result < 0)
                {
                    Log.E("blend_subrect sws_scale error");
                    return;
                }
            }

            // Every branch leaves dstxsubw equal to min(rect.w, imgw), the number of luma columns
            // to blend: with rect.w=800 and imgw=720 it is 720, with rect.w=300 it is 300.
            int dstxsubw, intdstsubx;
            if (rect.w + rect.x > imgw)
            {
                if (rect.w > imgw)
                {
                    dstxsubw = AVUtil.av_clip(imgw, 0, imgw);
                }
                else
                {
                    dstxsubw = AVUtil.av_clip(rect.w, 0, imgw);
                }
            }
            else
            {
                dstxsubw = AVUtil.av_clip(rect.w, 0, imgw);
            }

            // The start column is clamped so the region fits, which shifts it left rather than
            // cropping: rect.x=600, width 300, imgw=720 gives 420.
            intdstsubx = AVUtil.av_clip(rect.x, 0, imgw - dstxsubw);


            // dstysuby and intdstsuby are the row count and start row, clamped the same way as the
            // columns above.
            int dstysuby, intdstsuby;
            if (rect.h + rect.y > imgh)
            {
                if (rect.h > imgh)
                {
                    dstysuby = AVUtil.av_clip(imgh, 0, imgh);
                }
                else
                {
                    dstysuby = AVUtil.av_clip(rect.h, 0, imgh);
                }
            }
            else
            {
                dstysuby = AVUtil.av_clip(rect.h, 0, imgh);
            }

            intdstsuby = AVUtil.av_clip(rect.y, 0, imgh - dstysuby);
            int x, y, y2, w, h, r, g, b;
            IntPtr _lum, pallete, dst_cb, dst_cr, pal;
            int dstnextlinewidth, alpha, cb, cr;
            int dstnextskipline;


            // Chroma planes have half the rows of luma in 4:2:0, so their start row is intdstsuby
            // >> 1.
            _lum = (IntPtr)(dst.data[0].ToInt64() + intdstsuby * dst.linesize[0]);
            dst_cb = (IntPtr)(dst.data[1].ToInt64() + (intdstsuby >> 1) * dst.linesize[1]);
            dst_cr = (IntPtr)(dst.data[2].ToInt64() + (intdstsuby >> 1) * dst.linesize[2]);
            // w counts the chroma bytes one blended row touches: start x=3 and width 4 cover luma
            // 3..6, chroma columns 1..3, so (5>>1) + (3 & ~4 & 1) = 3; h is the chroma start
            // column, x >> 1.
            w = ((dstxsubw + 1) >> 1) + (intdstsubx & (~dstxsubw) & 1);

            h = intdstsubx >> 1;
            dstnextlinewidth = dst.linesize[0];

            // Index source is the scaled copy when it was made, otherwise the subtitle's own
            // plane; the palette always comes from rect.pict.data[1].
            if (rect.w + rect.x > imgw || rect.h + rect.y > imgh)
            {
                wrap = pict.linesize[0];
                pallete = pict.data[0];
            }
            else
            {
                wrap = rect.pict.linesize[0];
                pallete = rect.pict.data[0];
            }
            pal = rect.pict.data[1];
            // An odd start row shares its chroma row with a frame row above the subtitle, so it is
            // blended alone before the two-row loop starts.
            if ((intdstsuby & 1) != 0)
            {
                _lum = (IntPtr)(_lum.ToInt64() + intdstsubx);
                dst_cb = (IntPtr)(dst_cb.ToInt64() + h);
                dst_cr = (IntPtr)(dst_cr.ToInt64() + h);

                // A lone pixel at an odd start column is one of four luma samples over its chroma
                // sample, so its alpha is quartered for the chroma blend.
                if ((intdstsubx & 1) != 0)
                {
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(alpha >> 2, Marshal.ReadByte(dst_cb), cb, 0));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(alpha >> 2, Marshal.ReadByte(dst_cr), cr, 0));
                    dst_cb = (IntPtr)(dst_cb.ToInt64() + 1);
                    dst_cr = (IntPtr)(dst_cr.ToInt64() + 1);
                    _lum = (IntPtr)(_lum.ToInt64() + 1);
                    pallete = (IntPtr)(pallete.ToInt64() + 1);
                }

                x = dstxsubw - (intdstsubx & 1);
                while (x >= 2)
                {
                    //拿到当前2个像素点的颜色值
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    // r, g and b hold summed Cb, Cr and alpha, not RGB; the last ALPHA_BLEND
                    // argument is 0, 1 or 2 as one, two or four samples were summed.
                    r = cb;
                    g = cr;
                    b = alpha;
                    //写第一个目标点的颜色值
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    //拿到第二个颜色值，和第一个颜色值相加
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, (IntPtr)(pallete.ToInt64() + 1), pal);
                    r += cb;
                    g += cr;
                    b += alpha;
                    //写第二个颜色值
                    Marshal.WriteByte(_lum, 1, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum, 1), y, 0));
                    //两个颜色值相加再除2，得到一个渐变的颜色值
                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cb), r, 1));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cr), g, 1));
                    dst_cb = (IntPtr)(dst_cb.ToInt64() + 1);
                    dst_cr = (IntPtr)(dst_cr.ToInt64() + 1);
                    pallete = (IntPtr)(pallete.ToInt64() + 2);
                    _lum = (IntPtr)(_lum.ToInt64() + 2);
                    x -= 2;
                }

                //不过一般情况下，字幕的font里面的图片宽度一般都是2的倍数，这个if就处理奇数的情况
                if (x != 0)
                {
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(alpha >> 2, Marshal.ReadByte(dst_cb), cb, 0));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(alpha >> 2, Marshal.ReadByte(dst_cr), cr, 0));
                    pallete = (IntPtr)(pallete.ToInt64() + 1);
                    _lum = (IntPtr)(_lum.ToInt64() + 1);
                }

                // Luma moved x + dstxsubw bytes into the row, so adding linesize minus both puts
                // it at the start of the next row; the index pointer and chroma pointers are
                // rewound the same way.
                _lum = (IntPtr)(_lum.ToInt64() + dstnextlinewidth - dstxsubw - intdstsubx);
                pallete = (IntPtr)(pallete.ToInt64() + wrap - dstxsubw);
                dst_cb = (IntPtr)(dst_cb.ToInt64() + dst.linesize[1] - w - h);
                dst_cr = (IntPtr)(dst_cr.ToInt64() + dst.linesize[2] - w - h);
            }

            // dstnextskipline is the gap from the end of a blended luma row to the start of the
            // next row.
            dstnextskipline = dstnextlinewidth - dstxsubw - intdstsubx;

            // Remaining rows are handled two at a time, because each chroma row covers two luma
            // rows.
            y2 = dstysuby - (intdstsuby & 1);
            while (y2 >= 2)
            {
                _lum = (IntPtr)(_lum.ToInt64() + intdstsubx);
                dst_cb = (IntPtr)(dst_cb.ToInt64() + h);
                dst_cr = (IntPtr)(dst_cr.ToInt64() + h);
                // An odd start column is blended as a vertical pair: the pointers step down one
                // row and then back up one row and right one column.
                if ((intdstsubx & 1) != 0)
                {
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    r = cb;
                    g = cr;
                    b = alpha;
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    pallete = (IntPtr)(pallete.ToInt64() + wrap);
                    _lum = (IntPtr)(_lum.ToInt64() + dstnextlinewidth);

                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    r += cb;
                    g += cr;
                    b += alpha;
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cb), r, 1));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cr), g, 1));

                    dst_cb = (IntPtr)(dst_cb.ToInt64() + 1);
                    dst_cr = (IntPtr)(dst_cr.ToInt64() + 1);
                    _lum = (IntPtr)(_lum.ToInt64() - dstnextlinewidth + 1);
                    pallete = (IntPtr)(pallete.ToInt64() - wrap + 1);
                }
                x = dstxsubw - (intdstsubx & 1);
                // Each step covers a 2x2 luma block; the pointers step down a row after the top
                // pair and back up afterwards, and the four summed Cb/Cr/alpha values feed one
                // chroma sample with shift 2.
                while (x >= 2)
                {
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    r = cb;
                    g = cr;
                    b = alpha;
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, (IntPtr)(pallete.ToInt64() + 1), pal);
                    r += cb;
                    g += cr;
                    b += alpha;
                    Marshal.WriteByte(_lum, 1, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum, 1), y, 0));
                    pallete = (IntPtr)(pallete.ToInt64() + wrap);
                    _lum = (IntPtr)(_lum.ToInt64() + dstnextlinewidth);

                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    r += cb;
                    g += cr;
                    b += alpha;
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, (IntPtr)(pallete.ToInt64() + 1), pal);
                    r += cb;
                    g += cr;
                    b += alpha;
                    Marshal.WriteByte(_lum, 1, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum, 1), y, 0));

                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cb), r, 2));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cr), g, 2));


                    dst_cb = (IntPtr)(dst_cb.ToInt64() + 1);
                    dst_cr = (IntPtr)(dst_cr.ToInt64() + 1);
                    pallete = (IntPtr)(pallete.ToInt64() - wrap + 2);
                    _lum = (IntPtr)(_lum.ToInt64() - dstnextlinewidth + 2);
                    x -= 2;
                }

                // A trailing odd column is blended as a vertical pair, as at the start column.
                if (x != 0)
                {
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    r = cb;
                    g = cr;
                    b = alpha;
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    pallete = (IntPtr)(pallete.ToInt64() + wrap);
                    _lum = (IntPtr)(_lum.ToInt64() + dstnextlinewidth);
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    r += cb;
                    g += cr;
                    b += alpha;
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cb), r, 1));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cr), g, 1));

                    dst_cb = (IntPtr)(dst_cb.ToInt64() + 1);
                    dst_cr = (IntPtr)(dst_cr.ToInt64() + 1);

                    pallete = (IntPtr)(pallete.ToInt64() - wrap + 1);
                    _lum = (IntPtr)(_lum.ToInt64() - dstnextlinewidth + 1);
                }

                // Both luma rows of the pair are done, so the pointer skips the rest of this row
                // plus one full line; the index pointer moves from rowstart + dstxsubw to rowstart
                // + 2*wrap.
                _lum =(IntPtr)( _lum.ToInt64() + dstnextskipline + dstnextlinewidth);
                pallete = (IntPtr)(pallete.ToInt64() + wrap + (wrap - dstxsubw));
                dst_cb = (IntPtr)(dst_cb.ToInt64() + dst.linesize[1] - w - h);
                dst_cr = (IntPtr)(dst_cr.ToInt64() + dst.linesize[2] - w - h);

                y2 -= 2;
            }


            // An odd row count leaves one last row, blended the same way as an odd first row.
            if (y2 != 0)
            {
                _lum = (IntPtr)(_lum.ToInt64() + intdstsubx);
                dst_cb = (IntPtr)(dst_cb.ToInt64() + h);
                dst_cr = (IntPtr)(dst_cr.ToInt64() + h);

                if ((intdstsubx & 1) != 0)
                {
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(alpha >> 2, Marshal.ReadByte(dst_cb), cb, 0));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(alpha >> 2, Marshal.ReadByte(dst_cr), cr, 0));
                    dst_cb = (IntPtr)(dst_cb.ToInt64() + 1);
                    dst_cr = (IntPtr)(dst_cr.ToInt64() + 1);
                    _lum = (IntPtr)(_lum.ToInt64() + 1);
                    pallete = (IntPtr)(pallete.ToInt64() + 1);
                }

                x = dstxsubw - (intdstsubx & 1);
                while (x >= 2)
                {
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    r = cb;
                    g = cr;
                    b = alpha;
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, (IntPtr)(pallete.ToInt64() + 1), pal);
                    r += cb; g += cr; b += alpha;
                    Marshal.WriteByte(_lum, 1, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum, 1), y, 0));
                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cb), r, 1));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(b >> 2, Marshal.ReadByte(dst_cr), g, 1));
                    dst_cb = (IntPtr)(dst_cb.ToInt64() + 1);
                    dst_cr = (IntPtr)(dst_cr.ToInt64() + 1);
                    pallete = (IntPtr)(pallete.ToInt64() + 2);
                    _lum = (IntPtr)(_lum.ToInt64() + 2);
                    x -= 2;
                }

                // Nothing advances after this pixel because it is the last one written.
                if (x != 0)
                {
                    CommonClass.YUVA_IN(out y, out cb, out cr, out alpha, pallete, pal);
                    Marshal.WriteByte(_lum, CommonClass.ALPHA_BLEND(alpha, Marshal.ReadByte(_lum), y, 0));
                    Marshal.WriteByte(dst_cb, CommonClass.ALPHA_BLEND(alpha >> 2, Marshal.ReadByte(dst_cb), cb, 0));
                    Marshal.WriteByte(dst_cr, CommonClass.ALPHA_BLEND(alpha >> 2, Marshal.ReadByte(dst_cr), cr, 0));
                }
            }

            // This repeats the overflow test from the start, so the scaled copy and the scaler
            // context are released exactly when they were created.
            if (rect.w + rect.x > imgw || rect.h + rect.y > imgh)
            {
                AVCodecDll.avpicture_free(ref pict);
                SwsCale.sws_freeContext(cctx);
            }
        }
        int video_open(VideoState is1, int force_set_video_mode, VideoPicture vp)
        {
            try
            {
                int w = 0, h = 0;
                if (vp != null && vp.width != 0)
                {
                    // The default window size is refreshed from the picture first, so the fallback
                    // at default_width/default_height uses the current stream's size.
                    this.set_default_window_size(vp.width, vp.height, vp.sar);
                }

                // Size priority: full-screen size, then the windowed size, then the PictureBox
                // size (only when the picture has a width), then the default size.
                if (this.is_full_screen && this.fs_screen_width != 0)
                {
                    w = this.fs_screen_width;
                    h = this.fs_screen_height;
                }
                else if (!this.is_full_screen && this.screen_width != 0)
                {
                    w = this.screen_width;
                    h = this.screen_height;
                }
                else if (vp != null && vp.width != 0)
                {
                    if (picBox != null && picBox.IsHandleCreated && !picBox.Disposing && !picBox.IsDisposed)
                    {
                        w = picBox.Width;
                        h = picBox.Height;
                    }
                    else
                    {
                        if (picBox != null)
                        {
                            Log.E($"video_open error: picbox IsHandleCreated={picBox.IsHandleCreated},Disposing={picBox.Disposing},IsDisposed={picBox.IsDisposed}");
                        }
                        else
                        {
                            Log.E("video_open error: picbox =null");
                        }
                    }
                }
                else
                {
                    w = default_width;
                    h = default_height;
                }
                // Width is capped at 16383; height is not capped.
                w = CommonClass.FFMIN<Int32>(16383, w);
                // Returns without changes when a window exists, the stream and screen sizes
                // already match w x h, and no mode change is forced.
                if (this.sdlscreen != IntPtr.Zero && is1.width == this.screen_width &&
                this.screen_width == w && is1.height == this.screen_height &&
                this.screen_height == h && force_set_video_mode == 0)
                {
                    return 0;
                }

                // The PictureBox is a WinForms control, so setting Visible from another thread
                // goes through Invoke onto its UI thread.
                if (picBox != null && picBox.IsHandleCreated && !picBox.Disposing && !picBox.IsDisposed && (!picBox.Visible))
                {
                    if (picBox.InvokeRequired)
                    {
                        picBox.Invoke(new Action(() =>
                        {
                            try
                            {
                                if (!picBox.Visible)
                                {
                                    picBox.Visible = true;
                                }
                            }
                            catch { }
                        }));
                    }
                    else
                    {
                        picBox.Visible = true;
                    }
                }
                if (picBox != null && picBox.IsHandleCreated && !picBox.Disposing && !picBox.IsDisposed)
                {
                    if (this.sdlscreen != IntPtr.Zero && this.sdlRender != IntPtr.Zero)
                    {
                        // As in ffplay, an open window and renderer are kept: the textures of the
                        // picture queue belong to this renderer.
                        is1.width = w;
                        is1.height = h;
                        this.screen_width = w;
                        this.screen_height = h;
                        return 0;
                    }
                    // SDL wraps the control's native handle rather than opening its own window;
                    // the wrap is done on the UI thread when called from elsewhere.
                    if (picBox.InvokeRequired)
                    {
                        picBox.Invoke(new Action(() =>
                        {
                            sdlscreen = SDL.SDL_CreateWindowFrom(picBox.Handle);
                        }));
                    }
                    else
                    {
                        sdlscreen = SDL.SDL_CreateWindowFrom(picBox.Handle);
                    }
                }
                else
                {
                    if (picBox != null)
                    {
                        Log.E($"video_open error: picbox IsHandleCreated={picBox.IsHandleCreated},Disposing={picBox.Disposing},IsDisposed={picBox.IsDisposed}");
                    }
                    else
                    {
                        Log.E("video_open error: picbox =null");
                    }

                    return -1;
                }

                if (this.sdlscreen == IntPtr.Zero)
                {
                    error = "create window error!";
                    Log.E("SDL_CreateWindowFrom error:" + SDL.SDL_GetError());
                    return -1;
                }

                // bServerSystem forces a software renderer; otherwise hardware acceleration is
                // tried first and software is the fallback.
                if (CommonClass.bServerSystem)
                {
                    this.sdlRender = SDL.SDL_CreateRenderer(this.sdlscreen, -1, SDL.SDL_RendererFlags.SDL_RENDERER_SOFTWARE);
                }
                else
                {
                    this.sdlRender = SDL.SDL_CreateRenderer(this.sdlscreen, -1, SDL.SDL_RendererFlags.SDL_RENDERER_ACCELERATED);
                    if (this.sdlRender == IntPtr.Zero)
                    {
                        Log.E("SDL_CreateRenderer error:" + SDL.SDL_GetError() + "SDL_RENDERER_ACCELERATED error");
                        this.sdlRender = SDL.SDL_CreateRenderer(this.sdlscreen, -1, SDL.SDL_RendererFlags.SDL_RENDERER_SOFTWARE);
                    }
                }

                if (this.sdlRender == IntPtr.Zero)
                {
                    error = "Renderer init error!";
                    Log.E("SDL_CreateRenderer error:" + SDL.SDL_GetError());
                    return -1;
                }

                // The sizes are stored only after window and renderer both exist, so a failed open
                // leaves the cached sizes unchanged for the next call's comparison.
                is1.width = w;
                is1.height = h;
                this.screen_width = w;
                this.screen_height = h;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as -1, the same failure code as the
                // explicit error paths.
                Log.E(ex);
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Fills rect with the largest picture area that keeps the display aspect ratio, centered
        /// on the screen area: letterbox or pillarbox bars are left outside it.
        /// </summary>
        void calculate_display_rect(ref SDL.SDL_Rect rect, int scr_xleft, int scr_ytop, int scr_width, int scr_height, int pic_width, int pic_height, AVRational pic_sar)
        {
            double aspect_ratio;

            if (pic_sar.num == 0)
            {
                aspect_ratio = 0;
            }
            else
            {
                aspect_ratio = AVUtil.av_q2d(pic_sar);
            }

            // A zero, negative or missing sample aspect ratio counts as square pixels.
            if (aspect_ratio <= 0.0)
                aspect_ratio = 1.0;
            aspect_ratio *= (double)pic_width / (double)pic_height;

            /* XXX: we suppose the screen has a 1.0 pixel ratio */
            double pheight = scr_height;
            double pwidth;
            // The width is fitted to the full height first, rounded and then made even: a 720x576
            // picture with SAR 16/15 has ratio 4/3, so on 1280x720 the width is 960, x=160, y=0.
            double pheight_rint = CommonClass.rint(pheight * aspect_ratio);
            pwidth = ((int)pheight_rint) & ~1;
            // When too wide, the width is taken from the screen and the height recomputed: a 16:9
            // picture on 800x720 gets 800x450 at y=135.
            if (pwidth > scr_width)
            {
                pwidth = scr_width;
                double pwidth_rint = CommonClass.rint(pwidth / aspect_ratio);
                pheight = ((int)pwidth_rint) & ~1;
            }
            int x = (int)((scr_width - pwidth) / 2);
            int y = (int)((scr_height - pheight) / 2);

            rect.x = (scr_xleft + x);
            rect.y = (scr_ytop + y);
            // Width and height are kept at least 1.
            rect.w = (CommonClass.FFMAX<Int32>((int)pwidth, 1));
            rect.h = (CommonClass.FFMAX<Int32>((int)pheight, 1));
        }
        /// <summary>
        /// Reports whether the picture at the read index has already been shown, and clears that
        /// mark so the next pictq_next_picture call does not advance.
        /// </summary>
        int pictq_prev_picture(VideoState is1)
        {
            int ret = is1.pictq_rindex_shown;
            is1.pictq_rindex_shown = 0;
            return ret;
        }
        /// <summary>
        /// The first call after a new picture only marks it shown, so it stays available for
        /// redisplay; later calls free the slot.
        /// </summary>
        void pictq_next_picture(VideoState is1)
        {
            if (is1.pictq_rindex_shown == 0)
            {
                is1.pictq_rindex_shown = 1;
                return;
            }

            // The queue has three slots and the read index wraps at 3.
            if (++is1.pictq_rindex == 3)
                is1.pictq_rindex = 0;
            // The size drop and the signal happen under the queue mutex, so a producer waiting for
            // a free slot is woken.
            SDL.SDL_LockMutex(is1.pictq_mutex);
            is1.pictq_size--;

            SDL.SDL_CondSignal(is1.pictq_cond);
            SDL.SDL_UnlockMutex(is1.pictq_mutex);
        }
        void update_video_pts(VideoState is1, Double pts, Int64 pos, Int32 serial)
        {
            // The video clock is set first and the external clock then follows it; the byte
            // position is recorded for position-based seeking.
            set_clock(ref is1.vidclk, pts, serial);
            sync_clock_to_slave(ref is1.extclk, ref is1.vidclk);
            is1.video_current_pos = pos;
        }
        /// <summary>
        /// Returns how long vp should stay on screen: the pts gap to the next picture of the same
        /// serial, vp's stored duration when that gap is unusable, and 0 across a serial change.
        /// </summary>
        double vp_duration(VideoState is1, VideoPicture vp, VideoPicture nextvp)
        {
            if (vp.serial == nextvp.serial)
            {
                Double duration = nextvp.pts - vp.pts;
                if (double.IsNaN(duration) || duration <= 0 || duration > is1.max_frame_duration)
                {
                    //seek时的首帧有可能会出现这种情况，这时候就返回之前计算的duration
                    return vp.duration;
                }
                else
                    return duration;
            }
            else
            {
                return 0.0;
            }
        }
        /// <summary>
        /// Adjusts the nominal frame delay when another clock is master; with video as master the
        /// delay is returned unchanged.
        /// </summary>
        double compute_target_delay(double delay, VideoState is1)
        {
            if (get_master_sync_type(is1) != AV_SYNC.AV_SYNC_VIDEO_MASTER)
            {
                double diff;
                /* if video is slave, we try to correct big delays by duplicating or deleting a frame */
                diff = get_clock(ref is1.vidclk) - get_master_clock(is1);

                // When video is more than one second ahead and asetrate is off, the whole lead is
                // added to the delay at once, without the max_frame_duration check below.
                if (diff > 1.0 && asetrate == false)
                {
                    return CommonClass.FFMAX<double>(0, delay + diff);
                }
                // The threshold is the delay held to at most 0.1 and at least
                // AV_SYNC_THRESHOLD_MIN.
                Double sync_threshold = CommonClass.FFMAX<double>(AV_SYNC_THRESHOLD_MIN, CommonClass.FFMIN<double>(0.1, delay));
                if (!double.IsNaN(diff) && Math.Abs(diff) < is1.max_frame_duration)
                {
                    // Behind: delay 0.04 and diff -0.2 give max(0, -0.16) = 0, shown at once.
                    // Ahead with a long delay: the lead is added. Ahead with a short delay:
                    // doubled, 0.04 becomes 0.08.
                    if (diff <= -sync_threshold)
                        delay = CommonClass.FFMAX<double>(0, delay + diff);
                    else if (diff >= sync_threshold && delay > 0.1)
                        delay = delay + diff;
                    else if (diff >= sync_threshold)
                        delay = 2 * delay;
                }
            }
            return delay;
        }
        /// <summary>
        /// Runs at most once per playback: it returns early if playback never started, shutdown is
        /// already running, or the state is already aborted.
        /// </summary>
        internal void do_exit(VideoState is1, int ret)
        {
            try
            {
                if (bplaysuccess == false)
                {
                    return;
                }
                if (quit)
                    return;
                if (is1 != null)
                {
                    if (is1.abort_request == 1)
                        return;
                }
                
                // quit blocks re-entry while shutdown runs and is cleared at the end, together
                // with the other playback flags.
                quit = true;
                Console.WriteLine("开始退出");
                if (is1 != null)
                {
                    // Streams close before the renderer is destroyed, because closing frees the
                    // picture textures that belong to that renderer.
                    this.stream_close(is1);
                }
                Console.WriteLine("结束stream_close");
                if (au != null)
                {
                    // The au callback receives the current error text before any resource is
                    // released.
                    au(new ErrorData { error = error }, null);
                }
                AVCodecDll.av_lockmgr_register(null);
                CMDUtils.uninit_opts(this);
                if (vfilters_list != null)
                {
                    vfilters_list.Clear();
                    vfilters_list = null;
                }
                if (sdlRender != IntPtr.Zero)
                {
                    SDL.SDL_DestroyRenderer(sdlRender);
                    sdlRender = IntPtr.Zero;
                }
                if (sdlscreen != IntPtr.Zero)
                {
                    SDL.SDL_DestroyWindow(sdlscreen);
                    sdlscreen = IntPtr.Zero;
                }
                // The PictureBox is made visible again, through Invoke when called off its UI
                // thread.
                if (picBox != null && picBox.IsHandleCreated && !picBox.Disposing && !picBox.IsDisposed && (!picBox.Visible))
                {
                    if (picBox.InvokeRequired)
                    {
                        picBox.Invoke(new Action(() =>
                        {
                            try
                            {
                                if (!picBox.Visible)
                                {
                                    picBox.Visible = true;
                                }
                            }
                            catch { }
                        }));
                    }
                    else
                    {
                        picBox.Visible = true;
                    }
                }
                if (videoPlayProgress != null)
                {
                    // The final progress event reports DONE when ret is 0 or end of file,
                    // otherwise ERROR; the callback is then dropped so no later event fires.
                    videoPlayProgress(new Progress_EventData() { currentTime = 0, duration = 1, taskstate = (ret == 0 || ret == AVUtil.AVERROR_EOF()) ? Taskstate.DONE : Taskstate.ERROR }, null);
                }
                videoPlayProgress = null;
                if (YUV_data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(YUV_data);
                    YUV_data = IntPtr.Zero;
                }
                if (pic_rgb.data != null && pic_rgb.data[0] != IntPtr.Zero)
                {
                    AVCodecDll.avpicture_free(ref pic_rgb);
                }

                if (pic_yuv.data != null && pic_yuv.data[0] != IntPtr.Zero)
                {
                    AVCodecDll.avpicture_free(ref pic_yuv);
                }
                if (img_convert_rgb != IntPtr.Zero)
                {
                    SwsCale.sws_freeContext(img_convert_rgb);
                    img_convert_rgb = IntPtr.Zero;
                }
                Console.WriteLine("退出结束");
                if (at != null)
                {
                    // at receives EventArgs when ret is negative and null otherwise, so a null
                    // argument marks a normal end.
                    if (ret < 0)
                    {
                        at(this, new EventArgs());
                    }
                    else
                    {
                        at(this, null);
                    }
                }
                at = null;
                quit = false;
                bquit = true;
                CommonClass.bplay = false;
                bplaysuccess = false;
                _playState = PlayState.Stopped;
            }
            catch (Exception ex)
            {
                // bquit is set even if shutdown throws.
                bquit = true;
                Log.E(ex);
            }
        }
        /// <summary>
        /// Shuts down one playback's VideoState: it raises the abort flag, joins the read thread,
        /// then frees queues, pictures, subtitles and sync objects.
        /// </summary>
        void stream_close(VideoState is1)
        {
            int i = 0;
            if (is1.abort_request == 1)
                return;
            // Setting abort_request first makes a second call return at once; do_exit also checks
            // this flag.
            is1.abort_request = 1; //通知各线程退出
            // The pauses give worker threads time to see the flag before the read thread is
            // joined, with extra time when play_image is set.
            SDL.SDL_Delay(40);
           
            if(play_image)
            {
                SDL.SDL_Delay(40);
            }

            SDL.SDL_WaitThread(is1.read_tid, ref i);
            is1.read_tid = IntPtr.Zero;
            packet_queue_destroy(ref is1.videoq);
            packet_queue_destroy(ref is1.audioq);
            packet_queue_destroy(ref is1.subtitleq);
            // Three picture slots and six subtitle slots are freed, matching the queue sizes used
            // for this state.
            for (i = 0; i < 3; i++)
                free_picture(is1.pictq[i]);

            for (i = 0; i < 6; i++)
                free_subpicture(is1.subpq[i]);

            SDL.SDL_DestroyMutex(is1.pictq_mutex);
            SDL.SDL_DestroyCond(is1.pictq_cond);
            SDL.SDL_DestroyMutex(is1.subpq_mutex);
            SDL.SDL_DestroyCond(is1.subpq_cond);
            SDL.SDL_DestroyCond(is1.continue_read_thread);

            if (is1.img_convert_ctx != IntPtr.Zero)
            {
                SwsCale.sws_freeContext(is1.img_convert_ctx);
            }
            if (is1.silence_buf != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(is1.silence_buf);
                is1.silence_buf = IntPtr.Zero;
            }
            is1 = null;
            // SDL events still queued for the closed stream are discarded.
            SDL.SDL_FlushEvents(SDL.SDL_EventType.SDL_FIRSTEVENT, SDL.SDL_EventType.SDL_LASTEVENT);
        }
        void free_picture(VideoPicture vp)
        {
            // allocated == -1 marks a freed slot, which makes a repeated call harmless.
            if (vp.allocated != -1)
            {
                if (vp.bmp != IntPtr.Zero)
                {
                    SDL.SDL_DestroyTexture(vp.bmp);
                    vp.bmp = IntPtr.Zero;
                }

                AVCodecDll.avpicture_free(ref vp.picsrc);
                if (vp.pic_mutex != IntPtr.Zero)
                {
                    SDL.SDL_DestroyMutex(vp.pic_mutex);
                    vp.pic_mutex = IntPtr.Zero;
                }
                vp.allocated = -1;
            }
        }
        /// <summary>
        /// Releases the decoded subtitle data of one subtitle slot.
        /// </summary>
        void free_subpicture(SubPicture sp)
        {
            AVCodecDll.avsubtitle_free(ref sp.sub);
        }
        #endregion


    }
}
