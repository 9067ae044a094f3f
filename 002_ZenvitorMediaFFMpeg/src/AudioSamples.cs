/*
 * Builds a fixed-length waveform from an audio file through FFmpeg native calls. GetAudioWaveforms
 * checks that the file exists and calls Audio_Decode. Audio_Decode first runs init_audio, which
 * opens the container, picks the first audio stream, opens its decoder and sets up a resampler to
 * unsigned 8-bit at 44100 Hz. Decoded frames are resampled and copied into a managed buffer, and
 * GetSamples takes bytes from each full buffer at a fixed stride into the result array. The native
 * handles live in fields that these methods share, and exit releases them after decoding or after
 * a failed init.
 */
using System;
using System.Text;
using Zenvitor.Infrastructure.Utility;
using System.IO;
using System.Runtime.InteropServices;


namespace Zenvitor.Media.FFMpeg
{
    public class AudioSamples
    {
        /// <summary>
        /// Serves as the output sample rate, the size in bytes of the native output buffer, and the
        /// unit of the managed buffer size.
        /// </summary>
        public const int SAMPLE_ARRAY_SIZE = 44100;
        /// <summary>
        /// pFormatCtx, out_buffer, au_convert_ctx and pCodecCtx are set by init_audio, then freed
        /// and zeroed by exit.
        /// </summary>
        private IntPtr pFormatCtx;
        private IntPtr out_buffer;
        private IntPtr au_convert_ctx;
        private IntPtr pCodecCtx;
        private IntPtr pFrame;
        /// <summary>
        /// Index of the first audio stream in the container, or -1 when none was found.
        /// </summary>
        private int audioStream = -1;
        private byte[] buffer;
        private int buffer_size = 44100;// 采样, 1s
        /// <summary>
        /// Result array with one byte per requested point; positions that are never reached stay
        /// zero.
        /// </summary>
        private byte[] samples_arr;
        /// <summary>
        /// Container duration in seconds.
        /// </summary>
        private float duration;
        /// <summary>
        /// Together with out_sample_fmt, gives the bytes per converted sample, which turn the
        /// resampler's sample count into a byte count.
        /// </summary>
        private int out_channels;
        private AVSampleFormat out_sample_fmt;
        /// <summary>
        /// Distance in bytes between picked samples, set in Audio_Decode.
        /// </summary>
        private int step;

        private byte[] Audio_Decode(string path, int points_count, bool bfullwave)
        {
            int ret, got_picture;
            int data_size = 0;// out_buffer大小
            int audio_convert_ret = 0;
            int len = 0;
            int index = 0;
            int out_buffer_index = 0;
            int src_offset = 0;
            int debug_count = 0;
            // On failure, exit frees whatever init_audio had allocated before it stopped, and the
            // caller gets null.
            if (init_audio(path) < 0)
            {
                exit();
                return null;
            }

            samples_arr = new byte[points_count];
            // factor is the number of seconds of audio per output point.
            float factor = duration / points_count;
            // The buffer holds one second, or for longer spans a whole number of seconds above
            // factor; for example, 600 s and 400 points give factor 1.5 and a buffer of 2 × 44100
            // = 88200 bytes.
            if (factor < 1f)
            {
                buffer_size = SAMPLE_ARRAY_SIZE;
            }
            else
            {
                buffer_size = ((int)Math.Floor(factor) + 1) * SAMPLE_ARRAY_SIZE;
            }

            buffer = new byte[buffer_size];
            // Bytes between picks. Output is one byte per sample at 44100 Hz, so a byte index is a
            // sample index. With 120 s and 400 points, factor is 0.3 and step is 13230. If factor
            // times 44100 is below 1, step is kept at 1 so GetSamples always advances.
            step = Math.Max(1, (int)(factor * SAMPLE_ARRAY_SIZE));
            AVFrame frame;
            AVPacket packet = new AVPacket();
            AVCodecDll.av_init_packet(ref packet);
            // Reads every packet in the file; packets from other streams are only freed.
            while (AVFormatDll.av_read_frame(pFormatCtx, ref packet) >= 0)
            {
                if (packet.stream_index == audioStream)
                {
                    ret = AVCodecDll.avcodec_decode_audio4(pCodecCtx, pFrame, out got_picture, ref packet);
                    // A packet that fails to decode is skipped and decoding goes on.
                    if (ret < 0)
                    {
                        AVCodecDll.av_free_packet(ref packet);
                        continue;
                    }
                    if (got_picture > 0)
                    {
                        frame = (AVFrame)Marshal.PtrToStructure(pFrame, typeof(AVFrame));
                        // Converts the frame to the output format; the return value is samples per
                        // channel, which the next line turns into bytes.
                        audio_convert_ret = SWResample.swr_convert(au_convert_ctx, ref out_buffer, (uint)buffer_size, frame.data, frame.nb_samples);
                        data_size = audio_convert_ret * out_channels * AVUtil.av_get_bytes_per_sample(out_sample_fmt);
                        IntPtr out_buffer_data = out_buffer;
                        // Spreads the converted bytes across the managed buffer: fill it, sample
                        // it when full, then copy the rest of this frame from its start.
                        while (data_size > 0)
                        {
                            len = buffer_size - out_buffer_index;
                            if (len > data_size)
                            {
                                len = data_size;
                            }

                            Marshal.Copy(out_buffer_data, buffer, out_buffer_index, len);
                            out_buffer_data = IntPtr.Add(out_buffer_data, len);
                            out_buffer_index = out_buffer_index + len;
                            if (out_buffer_index >= buffer_size)
                            {
                                index += GetSamples(buffer, src_offset, out_buffer_index, samples_arr, index, step, bfullwave);
                                // Carries the stride across buffers so picks stay evenly spaced.
                                // With buffer_size 44100, step 13230 and src_offset 0, picks fall
                                // at 0, 13230, 26460 and 39690; 44100 % 13230 is 4410, so the next
                                // pick is at 13230 − 4410 = 8820 in the new buffer, which is
                                // absolute byte 52920.
                                src_offset = (step - (out_buffer_index - src_offset) % step) % step;
                                out_buffer_index = 0;
                            }

                            data_size = data_size - len;
                        }
                    }
                }

                AVCodecDll.av_free_packet(ref packet);
            }

            // Samples the partly filled last buffer from its start.
            if (out_buffer_index != 0)
            {
                index += GetSamples(buffer, 0, out_buffer_index, samples_arr, index, step, bfullwave);
            }


            Console.WriteLine(debug_count);
            exit();
            return samples_arr;
        }

        /// <summary>
        /// Releases the resampler, the output buffer, the codec and the input in that order,
        /// zeroing each field so a repeated call skips it.
        /// </summary>
        private void exit()
        {
            if (au_convert_ctx != IntPtr.Zero)
            {
                SWResample.swr_free(ref au_convert_ctx);
                au_convert_ctx = IntPtr.Zero;
            }

            if (out_buffer != IntPtr.Zero)
            {
                AVUtil.av_free(out_buffer);
                out_buffer = IntPtr.Zero;
            }

            if (pCodecCtx != IntPtr.Zero)
            {
                AVCodecDll.avcodec_close(pCodecCtx);
                pCodecCtx = IntPtr.Zero;
            }

            if (pFormatCtx != IntPtr.Zero)
            {
                AVFormatDll.avformat_close_input(ref pFormatCtx);
                pFormatCtx = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns 0 on success, or -1 after logging the first step that fails; fields set before
        /// the failure are left for exit to release.
        /// </summary>
        private int init_audio(string path)
        {
            pFormatCtx = AVFormatDll.avformat_alloc_context();
            // The path goes to the native open call as UTF-8 bytes.
            byte[] byData = System.Text.Encoding.UTF8.GetBytes(path);
            if (AVFormatDll.avformat_open_input(ref pFormatCtx, byData, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                Log.E("Couldn't open input stream." + "path=" + path.ToString());
                return -1;
            }

            if (AVFormatDll.avformat_find_stream_info(pFormatCtx, IntPtr.Zero) < 0)
            {
                Log.E("Couldn't find stream information." + "path=" + path.ToString());
                return -1;
            }

            // Prints the details of the opened input's streams.
            AVFormatDll.av_dump_format(pFormatCtx, 0, byData, 0);
            audioStream = -1;
            AVFormatContext pFormatCtx_t = (AVFormatContext)Marshal.PtrToStructure(pFormatCtx, typeof(AVFormatContext));
            // FFmpeg reports duration in microseconds, so dividing by 1000000 gives seconds.
            duration = pFormatCtx_t.duration / 1000000f;//单位s
            // Copies the native array of stream pointers into managed memory so that each AVStream
            // can be marshalled.
            IntPtr[] pFormatCtx_t_streams = new IntPtr[pFormatCtx_t.nb_streams];
            if (pFormatCtx_t.nb_streams > 0)
            {
                Marshal.Copy(pFormatCtx_t.streams, pFormatCtx_t_streams, 0, (int)pFormatCtx_t.nb_streams);
            }

            // Only the first stream whose codec type is audio is used.
            for (int i = 0; i < pFormatCtx_t.nb_streams; i++)
            {
                AVStream pFormatCtx_streams_t = (AVStream)Marshal.PtrToStructure(pFormatCtx_t_streams[i], typeof(AVStream));
                AVCodecContext codec = (AVCodecContext)Marshal.PtrToStructure(pFormatCtx_streams_t.codec, typeof(AVCodecContext));
                if (codec.codec_type == AVMediaType.AVMEDIA_TYPE_AUDIO)
                {
                    audioStream = i;
                    break;
                }
            }

            if (audioStream == -1)
            {
                Log.E("Didn't find a audio stream." + "path=" + path.ToString());
                return -1;
            }

            AVStream pFormatCtx_streams = (AVStream)Marshal.PtrToStructure(pFormatCtx_t_streams[audioStream], typeof(AVStream));
            // The stream's own codec context is opened here and closed later by exit.
            pCodecCtx = pFormatCtx_streams.codec;
            AVCodecContext pCodecCtx_t = (AVCodecContext)Marshal.PtrToStructure(pCodecCtx, typeof(AVCodecContext));
            IntPtr pCodec = AVCodecDll.avcodec_find_decoder(pCodecCtx_t.codec_id);
            if (pCodec == IntPtr.Zero)
            {
                Log.E("Codec not found." + "path=" + path.ToString());
                return -1;
            }

            if (AVCodecDll.avcodec_open2(pCodecCtx, pCodec, IntPtr.Zero) < 0)
            {
                Log.E("Could not open codec." + "path=" + path.ToString());
                return -1;
            }

            // Resampler output settings; out_channels is derived from this layout value.
            ulong out_channel_layout = 4;
            int out_nb_samples = pCodecCtx_t.frame_size;
            out_sample_fmt = AVSampleFormat.AV_SAMPLE_FMT_U8;
            int out_sample_rate = SAMPLE_ARRAY_SIZE;
            out_channels = AVUtil.av_get_channel_layout_nb_channels(out_channel_layout);
            int out_buffer_size = AVUtil.av_samples_get_buffer_size(IntPtr.Zero, out_channels, out_nb_samples, out_sample_fmt, 1);
            // Native destination for swr_convert, SAMPLE_ARRAY_SIZE bytes long.
            out_buffer = AVUtil.av_malloc((uint)SAMPLE_ARRAY_SIZE);
            pFrame = AVUtil.av_frame_alloc();
            // The input layout is the default for the decoder's channel count.
            long in_channel_layout = AVUtil.av_get_default_channel_layout(pCodecCtx_t.channels);
            au_convert_ctx = SWResample.swr_alloc();//创建音频转码器
            // Configures the output layout, format and rate, then the input ones, on the allocated
            // context.
            au_convert_ctx = SWResample.swr_alloc_set_opts(au_convert_ctx, (long)out_channel_layout, out_sample_fmt, out_sample_rate, in_channel_layout, pCodecCtx_t.sample_fmt,
                                                    pCodecCtx_t.sample_rate, 0, IntPtr.Zero);
            SWResample.swr_init(au_convert_ctx);//转码器初始化
            return 0;
        }

        /// <summary>
        /// Writes src[src_index], src[src_index + step] and so on below src_len into dst starting
        /// at index, stops when dst is full, and returns how many bytes it wrote.
        /// </summary>
        private int GetSamples(byte[] src, int src_index, int src_len, byte[] dst, int index, int step,bool bfullwave)
        {
            int len = index;
            for (int i = src_index; i < src_len; i += step)
            {
                if (dst.Length <= len)
                {
                    break;
                }

                // Full wave keeps the raw unsigned byte, where 128 is silence; otherwise the
                // distance from 128 is stored, so 200 and 56 both become 72.
                if (bfullwave)
                {
                    dst[len++] = src[i];
                }
                else
                {
                    dst[len++] = (byte)Math.Abs(src[i] - 128);
                }
            }

            return len - index;
        }

        /// <summary>
        /// Returns null if the file is missing or its audio cannot be opened; otherwise returns an
        /// array of exactly points_count bytes.
        /// </summary>
        public byte[] GetAudioWaveforms(string path, int points_count,bool bfullwave)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            byte[] wave_data = Audio_Decode(path, points_count, bfullwave);

            return wave_data;
        }
    }
}
