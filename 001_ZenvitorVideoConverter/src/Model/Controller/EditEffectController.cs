/*
 * Exposes the playback effects of a conversion task's source (speed, volume, contrast, brightness
 * and saturation) as integer slider values, converting to and from the stored values on every get
 * and set. Each setter writes through to the source and raises a change only when the user-facing
 * value actually moved. The snapshot override captures these five values for the base class's
 * transaction stack.
 */
using System;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Model.Controller
{
    internal class EditEffectController : EditController
    {
        public EditEffectController(Func<Media.FFMpeg.ConvertTask> getTask)
            : base(getTask)
        {
        }

        /// <summary>
        /// Writes neutral values through the setters: speed 1.0, volume 100, contrast and
        /// saturation factors of 1.0, and brightness 0.
        /// </summary>
        public override void Reset()
        {
            SpeedOfTrackBar = 0;
            Volume = 100;
            Contrast = 0;
            Brightness = 0;
            Saturation = 0;
        }

        /// <summary>
        /// A change also raises SpeedOfTrackBar, because that value is derived from Speed. Nearly
        /// equal values raise nothing, within whatever tolerance ApproxEquals applies.
        /// </summary>
        public double Speed
        {
            get => Task.Source.pts_rate;
            set
            {
                double curSpeed = Speed;
                Task.Source.pts_rate = value;
                if (!curSpeed.ApproxEquals(value))
                {
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SpeedOfTrackBar));
                }
            }
        }

        /// <summary>
        /// Maps speed to a slider where one unit above normal speed spans 2000 steps and the range
        /// below spans 4000, giving finer steps when slowing down. Example: 1.5 gives 0.5*2000 =
        /// 1000 and 0.75 gives -0.25*4000 = -1000; setting 1000 or -1000 maps back to 1.5 or 0.75.
        /// The double divisors keep the setter from truncating.
        /// </summary>
        public int SpeedOfTrackBar
        {
            get => Convert.ToInt32((Speed - 1) * (Speed >= 1 ? 2000 : 4000));
            set => Speed = 1 + value / (value >= 0 ? 2000d : 4000d);
        }

        // 0~100%
        public int Volume
        {
            get => Task.Source.volume;
            set
            {
                int curValue = Volume;
                Task.Source.volume = value;
                if (curValue != value)
                    OnPropertyChanged();
            }
        }

        //-100~100%
        public int Contrast
        {
            // Stored as a factor around 1: -100 becomes 0.0, 0 becomes 1.0 and 100 becomes 2.0.
            // The getter rounds back to a whole percent.
            get => Convert.ToInt32((Task.Source.contrast - 1) * 100);
            set
            {
                int curValue = Contrast;
                Task.Source.contrast = value / 100.0 + 1;
                if (curValue != value)
                    OnPropertyChanged();
            }
        }

        //-100~100%
        public int Brightness
        {
            // Stored as an offset: 50 becomes 0.5 and -100 becomes -1.0.
            get => Convert.ToInt32(Task.Source.brightness * 100);
            set
            {
                int curValue = Brightness;
                Task.Source.brightness = value / 100.0;
                if (curValue != value)
                    OnPropertyChanged();
            }
        }

        //-100~50%
        public int Saturation
        {
            // Uses two scales: below 1.0 each percent is 0.01, above it each percent is 0.02. So
            // -100 becomes 0.0, 0 becomes 1.0 and 50 becomes 2.0. The getter picks the scale from
            // the stored factor and the setter from the sign, and the two agree.
            get
            {
                var curValue = Task.Source.saturation;
                return Convert.ToInt32((curValue - 1) * (curValue < 1 ? 100 : 50));
            }
            set
            {
                int curValue = Saturation;
                Task.Source.saturation = value / (value < 0 ? 100d : 50d) + 1;
                if (curValue != value)
                    OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaces the base snapshot rather than extending it, so a cancelled transaction restores
        /// only these five values. The restore runs back through the setters, which convert the
        /// percentages to stored factors again.
        /// </summary>
        protected override IBackupBasic CreateBackupInfo()
        {
            var info = new BackupInfo()
            {
                Speed = Speed,
                Volume = Volume,
                Contrast = Contrast,
                Brightness = Brightness,
                Saturation = Saturation,
            };
            return new BackupBasicAction<BackupInfo>(info, x =>
            {
                Speed = x.Speed;
                Volume = x.Volume;
                Contrast = x.Contrast;
                Brightness = x.Brightness;
                Saturation = x.Saturation;
            });
        }
        private class BackupInfo
        {
            public double Speed { get; set; }
            public int Volume { get; set; }
            public int Contrast { get; set; }
            public int Brightness { get; set; }
            public int Saturation { get; set; }
        }
    }
}
