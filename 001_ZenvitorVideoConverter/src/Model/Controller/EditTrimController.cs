/*
 * Keeps a task's trim settings in step with an editable list of time ranges. The ranges live in
 * ClipRanges, a selectable list whose change and selection events are turned into property
 * notifications. InnerOnPropertyChanged reacts to those notifications and to IsKeepTrim by
 * rewriting Task.Source.ClipTimes. It either copies the ranges as kept segments or writes the gaps
 * between them, with range positions multiplied by 1000. AddTrimMarker places a new range in free
 * space from the play position, the SetClipRange methods edit the selected range in place, and
 * CreateBackupInfo snapshots the ranges so a restore can replace them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Controls.WControl.Model;

namespace Zenvitor.VideoConverter.Model.Controller
{
    class EditTrimController : EditController
    {
        public EditTrimController(Func<ConvertTask> getTask)
            : base(getTask)
        {
            ClipRanges = new SelectableList<ClipRange>();
            // List edits and selection moves are forwarded as property notifications, and those
            // notifications drive the clip-time rebuild in InnerOnPropertyChanged.
            ClipRanges.CollectionChanged += (sender, args) => OnPropertyChanged("ClipRanges");
            ClipRanges.SelectedChanged += (sender, args) => OnPropertyChanged("CurrentClipRange");

            IsKeepTrim = true;
            // Raised once after setup so the handlers keyed on ClipRanges run for the initial
            // empty list and the clip times start out matching it.
            OnPropertyChanged("ClipRanges");
        }

        public override void Reset()
        {
            SetClipRanges(null);
            IsKeepTrim = true;
            IsPlaybackOnlyTrim = false;
        }


        public List<ClipTime> ClipTimeList
        {
            // When the source has no list, an empty one is created and stored on it, so callers
            // get the list the task itself holds.
            get { return Task.Source.ClipTimes ?? (Task.Source.ClipTimes = new List<ClipTime>()); }
        }

        public SelectableList<ClipRange> ClipRanges { get; }
        public ClipRange CurrentClipRange
        {
            get { return ClipRanges.Current; }
            set { ClipRanges.Current = value; }
        }

        private bool _isKeepTrim;

        public bool IsKeepTrim
        {
            get { return _isKeepTrim; }
            set { SetProperty(ref _isKeepTrim, value); }
        }

        private bool _isShowClipRanges;

        public bool IsShowClipRanges
        {
            get { return _isShowClipRanges; }
            set { SetProperty(ref _isShowClipRanges, value); }
        }
        private bool _isPlaybackOnlyTrim;

        public bool IsPlaybackOnlyTrim
        {
            get { return _isPlaybackOnlyTrim; }
            set { SetProperty(ref _isPlaybackOnlyTrim, value); }
        }

        private int _playPosition;

        [DebugShow(IsHidden = true)]
        public int PlayPosition
        {
            get { return _playPosition; }
            set { SetProperty(ref _playPosition, value); }
        }

        private int _minPlayPosition;

        public int MinPlayPosition
        {
            get { return _minPlayPosition; }
            set { SetProperty(ref _minPlayPosition, value); }
        }

        private int _maxPlayPosition;

        public int MaxPlayPosition
        {
            get { return _maxPlayPosition; }
            set { SetProperty(ref _maxPlayPosition, value); }
        }

        protected override void InnerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.InnerOnPropertyChanged(sender, args);
            switch (args.PropertyName)
            {
                case "ClipRanges":
                case "CurrentClipRange":
                    // Marks the range at the list's current index as selected and clears the flag
                    // on every other range.
                    ClipRanges.ForEach((r, i) => r.Selected = i == ClipRanges.Index);
                    break;
            }
            switch (args.PropertyName)
            {
                case "IsKeepTrim":
                case "CurrentClipRange":
                case "ClipRanges":
                    if (IsKeepTrim)
                    {
                        // In keep mode each range becomes one clip, in ClipRange's own ordering,
                        // with Left and Right scaled by 1000.
                        var ranges = ClipRanges.OrderBy(range => range);
                        SetClipTimes(ranges.Select(range => new ClipTime { start_time = range.Left * 1000, stop_time = range.Right * 1000 }).ToArray());
                    }
                    else
                    {
                        var ranges = ClipRanges.OrderBy(range => range);
                        // In cut mode the complement is written. The seed is one open clip
                        // starting at 0. Each range closes the open clip at its Left when there is
                        // a gap and opens a new one at its Right; when it overlaps, it only pushes
                        // the open start to the larger value. E.g. ranges 2–5 and 8–10 give
                        // {0,2000}, {5000,8000} and an open clip at 10000, while a range 4–7 after
                        // 2–5 just moves the open start from 5000 to 7000.
                        var clipTimes = ranges.Aggregate(new[] { new ClipTime { start_time = 0 } }, (times, range) =>
                        {
                            var lastTime = times.Last().start_time;
                            var leftTime = range.Left * 1000;
                            if (lastTime < leftTime)
                            {
                                return
                                    times.Take(times.Length - 1)
                                        .Concat(new[]{new ClipTime{start_time = lastTime, stop_time = leftTime},  new ClipTime{start_time = range.Right * 1000}})
                                        .ToArray();
                            }
                            else
                            {
                                return times.Take(times.Length - 1).AddTail(new ClipTime { start_time = Math.Max(lastTime, range.Right * 1000) }).ToArray();
                            }
                        });

                        if (clipTimes.Length > 0)
                        {
                            // The trailing open clip is closed at Duration, which is compared
                            // directly with the scaled times. It is dropped instead when it
                            // already starts at or past Duration, as when the last range reaches
                            // the end.
                            var lastTime = clipTimes.Last().start_time;
                            var destinateTime = Duration;
                            clipTimes =
                                lastTime >= destinateTime
                                    ? clipTimes.Take(clipTimes.Length - 1).ToArray()
                                    : clipTimes.Take(clipTimes.Length - 1)
                                        .AddTail(new ClipTime {start_time = lastTime, stop_time = destinateTime})
                                        .ToArray();
                        }
                        SetClipTimes(clipTimes);
                    }
                    break;
            }
        }
        private void SetClipTimes(IEnumerable<ClipTime> clipTimes)
        {
            // The existing list is refilled rather than replaced, so the object stored on
            // Task.Source keeps receiving the updates.
            ClipTimeList.Clear();
            ClipTimeList.AddRange(clipTimes ?? new ClipTime[0]);
        }
        private void SetClipRanges(IEnumerable<ClipRange> clipRanges)
        {
            ClipRanges.Clear();
            // Passing null clears all ranges; Reset and the backup restore use this to replace the
            // whole set.
            AddClipRanges(clipRanges != null ? clipRanges.ToArray() : null);
        }

        private void AddClipRanges(params ClipRange[] clipRanges)
        {
            ClipRanges.AddRange(clipRanges ?? new ClipRange[0]);
            // Selects the last range, which after an add is the new one; on an empty list the
            // index becomes -1.
            ClipRanges.Index = ClipRanges.Count - 1;
        }

        /// <summary>
        /// Looks for free time at or after PlayPosition and adds a range there that is longer than
        /// minLength and at most a sixth of the Min–Max span. Each pass finds the next range edges
        /// past curBegin, with 0 meaning none. If curBegin sits inside a range, the candidate
        /// starts one past that range's Right; otherwise it starts at curBegin. It ends one before
        /// the next range's Left, or one before MaxPlayPosition.
        /// </summary>
        public void AddTrimMarker(long minLength = 1000)
        {
            long curBegin = PlayPosition;
            var max = MaxPlayPosition;
            var increaseBy = (MaxPlayPosition - MinPlayPosition) / 6;
            var break1 = false;
            long latest = 0;
            long next = 0;
            while (!break1)
            {
                long rangeRight = ClipRanges.Count > 0 ? ClipRanges.OrderBy(range => range).Select(range => range.Right).FirstOrDefault(right => right > curBegin) : 0;
                long rangeLeft = ClipRanges.Count > 0 ? ClipRanges.OrderBy(range => range).Select(range => range.Left).FirstOrDefault(left => left > curBegin) : 0;

                // E.g. with Min 0, Max 60000 (step 10000) and one range 8000–20000: from 5000 the
                // next Left, 8000, comes before the Right, 20000, so the new range is 5000–7999.
                // From 10000 no Left follows, so the new range starts at 20001 and ends at 30001.
                latest = rangeRight > rangeLeft && rangeLeft != 0 || rangeRight == 0 && rangeLeft == 0
                    ? curBegin
                    : rangeRight + 1;
                next = Math.Min(latest + increaseBy, (rangeLeft != 0 ? rangeLeft : max) - 1);

                if (next - latest > minLength)
                {
                    break1 = true;
                }
                else
                {
                    // When the gap is too short, the search jumps to the next range and tries past
                    // it; with no later range, nothing is added.
                    if (rangeLeft == 0)
                    {
                        break;
                    }
                    curBegin = rangeLeft;
                }
            }
            if (break1)
            {
                AddClipRanges(new ClipRange {Left = latest, Right = next});
            }
        }

        public void SetClipRangeLeft(long value)
        {
            if (ClipRanges.Current != null)
            {
                ClipRanges.Current.Left = value;
                // The range is changed in place, so the notification is raised by hand to rerun
                // selection marking and the clip-time rebuild.
                OnPropertyChanged("CurrentClipRange");
            }
        }

        public void SetClipRangeRight(long value)
        {
            if (ClipRanges.Current != null)
            {
                ClipRanges.Current.Right = value;
                OnPropertyChanged("CurrentClipRange");
            }
        }

        protected override IBackupBasic CreateBackupInfo()
        {
            // Restoring clears the list and re-adds the snapshot, which leaves the last range
            // selected.
            return new BackupBasicAction<BackupInfo>(new BackupInfo
            {
                ClipRanges = ClipRanges.ToArray().DeepClone()
            }, info =>
            {
                SetClipRanges(info.ClipRanges);
            });
        }

        class BackupInfo
        {
            public ClipRange[] ClipRanges { get; set; }
        }
    }
}
