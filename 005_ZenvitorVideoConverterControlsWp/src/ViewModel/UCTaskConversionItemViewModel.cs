/*
 * Fills one conversion item's display and choice state from a task that is typed as dynamic, so
 * each member access is resolved at run time. It reads the task's convert parameters and decides
 * whether the input and output are audio-only. It builds an OutputMediaFileInfo to estimate the
 * output size and formats the source and destination labels. It then rebuilds the audio and
 * subtitle choice lists, keeping surviving user profiles and input streams, and repairs negative
 * selections.
 */
using System;
using System.Linq;
using Zenvitor.VideoConverter.Resources;
using GalaSoft.MvvmLight;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Infrastructure;
using System.Collections.Generic;
using Zenvitor.Infrastructure.Extension;
using System.IO;

namespace Zenvitor.VideoConverter.Controls.Wpf.ViewModel
{
    partial class UCTaskConversionItemViewModel : ViewModelBase, IDisposable
    {
        #region UpdateData
        void UpdateData(dynamic task)
        {
            string fname = task.FilePath as string;
            dynamic param = task.ConvertTask;
            // A missing or non-int qscale becomes 0; only a negative value turns on the
            // bitrate-based size estimate and passes the video bitrate below.
            var qscale = param.qscale as int? ?? 0;
            var negativeQScale = qscale < 0;
            int stream = param.video_stream as int? ?? 0;
            // A video_stream of -1 marks the input as audio-only. The output is audio-only in that
            // case, or when the first preset has no Video.
            var audioOnly = stream == -1;
            var outAudioOnly = audioOnly;
            ProfileAudio outputAudioInfo = null;

            // Only the first preset is consulted; with no presets, outputAudioInfo stays null and
            // the output follows the input's audio-only state.
            if (task.OutProfile.Presets != null && task.OutProfile.Presets.Length > 0)
            {
                dynamic preset = task.OutProfile.Presets[0];
                outputAudioInfo = preset.Audio;
                if (preset.Video == null)
                {
                    outAudioOnly = true;
                }
            }
            _inMediaType = (audioOnly ? EnumMediaType.Audio : EnumMediaType.Video);
            _outMediaType = (outAudioOnly ? EnumMediaType.Audio : EnumMediaType.Video);

            string in_format = param.in_fname as string;
            int in_width = param.in_reso_w as int? ?? 0;
            int in_height = param.in_reso_h as int? ?? 0;

            string in_channel_layout;
            if (task.ProfileAudio == null)
            {
                in_channel_layout = null;
            }
            else
                in_channel_layout = task.ProfileAudio.Channels as string;

            long length = task.FileSize as long? ?? 0L;
            TimeSpan time = task.Duration as TimeSpan? ?? TimeSpan.Zero;
            List<ClipTime> clips = param.clip_time_list as List<ClipTime>;
            // clip_duration values are multiplied by 10 to get ticks of 100 ns, so they are
            // treated as microseconds: clips of 1,500,000 and 2,500,000 give 40,000,000 ticks,
            // which is 4 s. With no clips, the full source duration is used.
            TimeSpan duration = clips.IsNullOrEmpty() ? time : TimeSpan.FromTicks(clips.Sum(clip => clip.clip_duration) * 10);

            // Bitrates are divided by 1000, so 128000 becomes 128. Video fields are zeroed for
            // audio-only output so they don't feed the size estimate.
            OutputMediaFileInfo param2 = new OutputMediaFileInfo()
            {
                Width = outAudioOnly ? 0 : param.out_reso_w,
                Height = outAudioOnly ? 0 : param.out_reso_h,
                Framerate = outAudioOnly ? 0 : param.out_framerate,
                Duration = duration.TotalSeconds,
                Audio_bitrate = param.out_abitrate / 1000,
                Video_bitrate = !outAudioOnly && negativeQScale ? param.out_vbitrate / 1000 : 0,
                ACodec_name = param.out_acname,
                VCodec_name = param.out_vcname,
            };

            string out_format = param.out_fname as string;

            int out_width = param.out_reso_w as int? ?? 0;
            int out_height = param.out_reso_h as int? ?? 0;

            string out_channel_layout = param.out_channel_layout as string;

            var outputsize = param2.OutputSize;

            ValueFileName = Path.GetFileName(fname);
            ValueFormatSrc = in_format;
            // TotalHours is cast instead of using Hours, so a 25-hour file shows 25:00:00 rather
            // than wrapping to 01:00:00.
            ValueDurationSrc = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
            ValueResolutionSrc = _inMediaType == EnumMediaType.Audio ? in_channel_layout : string.Format("{0}×{1}", in_width, in_height);
            ValueSizeSrc = MathExt.ToFileSizeFormat(length);
            ValueFormatDst = out_format;
            ValueDurationDst = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)duration.TotalHours, duration.Minutes, duration.Seconds);
            // For audio output, the preset's channel setting takes precedence over the raw
            // out_channel_layout.
            ValueResolutionDst = _outMediaType == EnumMediaType.Audio ? (outputAudioInfo != null ? new DisplayString(outputAudioInfo.Channels).ToString() : out_channel_layout) : string.Format("{0}×{1}", out_width, out_height);
            ValueSizeDst = negativeQScale ? string.Format("~{0:F0} MB", outputsize) : Languages.Get("auto", false);
            LabelResolutionIn = Languages.Get(_inMediaType == EnumMediaType.Audio ? "channels" : "frame_size", false) + ":";
            LabelResolutionOut = Languages.Get(_outMediaType == EnumMediaType.Audio ? "channels" : "frame_size", false) + ":";

            // Keeps only real ProfileAudio entries from the old list. StreamInfo entries and the
            // Empty/New placeholders are dropped here and re-added from the task below.
            ProfileAudio[] profileAudios = ListProfileAudios.OfType<ProfileAudio>()
                                        .Where(audio => audio != null && audio.AudioInfo != null && !audio.IsEmpty && !audio.IsNew).ToArray();
            ListProfileAudios.Clear();
            // External audio goes first and is selected; the kept profiles with the same AudioInfo
            // are removed so it is not listed twice.
            if (task.ConvertTask != null && task.ConvertTask.external_audioinfo != null)
            {
                ListProfileAudios.Add(new ProfileAudio(task.ConvertTask.external_audioinfo));
                SelectedIndexProfileAudio = 0;
                profileAudios = profileAudios
                                        .Where(audioItem => audioItem.AudioInfo != task.ConvertTask.external_audioinfo).ToArray();
            }
            ListProfileAudios.AddRange(profileAudios.Cast<object>());
            if (task.ProfileAudio != null)
            {
                StreamInfo[] inputStreams = task.ProfileAudio.StreamInfos as StreamInfo[];
                if (inputStreams != null)
                {
                    ListProfileAudios.AddRange(inputStreams.Cast<object>());
                }
            }
            // The Empty and New placeholders are offered only when the input has video.
            if (task.ConvertTask != null && task.ConvertTask.video_stream != -1)
            {
                ListProfileAudios.AddRange(new object[] { ProfileAudio.Empty, ProfileAudio.New });
            }
            // If no selection was carried over, the first entry is selected; an empty list still
            // gets index 0.
            if (SelectedIndexProfileAudio < 0)
            {
                SelectedIndexProfileAudio = 0;
            }

            ProfileSubtitle[] profileSubtitles = ListProfileSubtitles.OfType<ProfileSubtitle>()
                                        .Where(profile => profile != null && profile.SubInfo != null && !profile.IsEmpty && !profile.IsNew).ToArray();
            ListProfileSubtitles.Clear();
            // An external subtitle is used only when no embedded subtitle stream is chosen
            // (subtitle_stream -1) and sub_info is set.
            if (task.ConvertTask != null && task.ConvertTask.subtitle_stream == -1 && task.ConvertTask.sub_info != null)
            {
                ListProfileSubtitles.Add(new ProfileSubtitle(task.ConvertTask.sub_info));
                SelectedIndexProfileSubtitle = 0;
                profileSubtitles = profileSubtitles
                                    .Where(profile => profile.SubInfo != task.ConvertTask.sub_info).ToArray();
            }
            ListProfileSubtitles.AddRange(profileSubtitles.Cast<object>());
            if (task.ProfileSubtitle != null)
            {
                StreamInfo[] inputStreams = task.ProfileSubtitle.StreamInfos as StreamInfo[];
                if (inputStreams != null)
                {
                    ListProfileSubtitles.AddRange(inputStreams.Cast<object>());
                }
            }
            // Unlike audio, Empty is always offered for subtitles, so the list is never empty and
            // index 0 is valid; New still requires video input.
            ListProfileSubtitles.Add(ProfileSubtitle.Empty);
            if (task.ConvertTask != null && task.ConvertTask.video_stream != -1)
            {
                ListProfileSubtitles.Add(ProfileSubtitle.New);
            }
            if (SelectedIndexProfileSubtitle < 0)
            {
                SelectedIndexProfileSubtitle = 0;
            }
        }
        #endregion
    }
}
