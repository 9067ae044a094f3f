/*
 * Wraps the conversion task returned by a delegate so an editing view can read and change its
 * output preset and output size, and keeps an undo stack of snapshots for edit sessions. Setting
 * the preset raises a property change, and the controller's own handler catches it to recompute
 * the original output size from the input size, the aspect ratio and the preset dimensions.
 * TransactionBegin pushes a snapshot, TransactionCancel pops and restores it, and
 * TransactionCommit pops and drops it, so the calls nest like brackets. Derived controllers
 * override the handler, Reset and the snapshot factory to add their own state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Media.FFMpeg.Resources;

namespace Zenvitor.VideoConverter.Model.Controller
{
    internal class EditController : BindableBase
    {
        /// <summary>
        /// Invoked on every Task access, so the controller works on whatever task the delegate
        /// returns at that moment. A null delegate makes Task null, and only Refresh guards against
        /// that.
        /// </summary>
        private readonly Func<ConvertTask> _getTask;
        /// <summary>
        /// Holds the snapshots of open transactions, newest on top. Each Begin adds one and each
        /// Cancel or Commit removes one, so nested sessions unwind in reverse order.
        /// </summary>
        private readonly Stack<IBackupBasic> _backups;
        private Size _originalOutputSize;

        public EditController(Func<ConvertTask> getTask)
        {
            _getTask = getTask;
            _backups = new Stack<IBackupBasic>();

            // Listening to its own change events routes every property set, including sets made by
            // derived classes, through InnerOnPropertyChanged.
            PropertyChanged += InnerOnPropertyChanged;
        }

        public ConvertTask Task => _getTask?.Invoke();

        /// <summary>
        /// The setter raises a change even when the same preset is assigned again, so
        /// OriginalOutputSize is recomputed on every assignment.
        /// </summary>
        public ProfilePreset OutputPreset
        {
            get { return Task.OutputPreset; }
            set
            {
                Task.OutputPreset = value;
                OnPropertyChanged();
            }
        }

        public string Path => Task.Source.Path;
        public long Duration => Task.Source.duration;

        public Size InputSize => new Size(Task.Source.Width, Task.Source.Height);
        public double InAspectRatio => Task.Source.aspect_ratio;

        public Size OriginalOutputSize
        {
            get => _originalOutputSize;
            private set => SetProperty(ref _originalOutputSize, value);
        }

        /// <summary>
        /// Reads the size from the preset's video profile, or falls back to the input size when the
        /// preset has no video profile.
        /// </summary>
        public Size OutputSize
        {
            get
            {
                ProfileVideo profileVideo = OutputPreset.Video;

                if (profileVideo != null)
                {
                    return new Size(profileVideo.Width, profileVideo.Height);
                }
                else
                {
                    return InputSize;
                }
            }
            // Only a video profile can hold the new size. Without one the value is dropped,
            // although a change is still raised if it differs from the input size. With one, the
            // event fires only when the width or height actually changed.
            protected set
            {
                Size curSize = OutputSize;
                ProfileVideo profileVideo = OutputPreset.Video;
                if (profileVideo != null)
                {
                    profileVideo.Width = value.Width;
                    profileVideo.Height = value.Height;
                }
                if (curSize != value)
                    OnPropertyChanged();
            }
        }

        public bool PlayAsAudio => Task.PlayAsAudio;

        /// <summary>
        /// Recomputes OriginalOutputSize whenever OutputPreset changes. The input size is kept when
        /// the preset or its video profile is missing, when both sizes are empty, when the profile
        /// asks for the original, or when neither dimension is positive. Otherwise a missing height
        /// is derived from the width, then a missing width from the height; if neither applies, the
        /// preset size is used unchanged.
        /// </summary>
        protected virtual void InnerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(OutputPreset):
                    {
                        Size size = InputSize;
                        Size originalOutputSize = size;
                        ProfileVideo profileVideo = OutputPreset?.Video;

                        if (profileVideo != null)
                        {
                            //input video
                            double inputVideoRatio = InAspectRatio;
                            //output video size
                            Size outSize = new Size(profileVideo.Width, profileVideo.Height);

                            //check whether need calculate output size
                            bool isNeed = !size.IsEmpty || !outSize.IsEmpty;
                            if (isNeed)
                            {
                                // Example: an input of 1920x1080 with ratio 1.7778 and a preset of
                                // 1280x0 skips this branch. The next test then gives 1280 x
                                // Convert.ToInt32(1280 / 1.7778) = 1280x720. A non-positive ratio
                                // bypasses both derivations and keeps the preset size, zeros
                                // included.
                                if (profileVideo.IsUseOriginal || (outSize.Width <= 0 && outSize.Height <= 0))
                                    originalOutputSize = size;                                                  //use original
                                else
                                {
                                    //change output size
                                    if (inputVideoRatio > 0 && (profileVideo.IsNotSetHeight || outSize.Height <= 0))
                                        originalOutputSize = new Size(outSize.Width, Convert.ToInt32(outSize.Width / inputVideoRatio));
                                    else if (inputVideoRatio > 0 && (profileVideo.IsNotSetWidth || outSize.Width <= 0))
                                        originalOutputSize = new Size(Convert.ToInt32(outSize.Height * inputVideoRatio), outSize.Height);
                                    else
                                        originalOutputSize = outSize;
                                }
                            }
                        }

                        OriginalOutputSize = originalOutputSize;
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing here; derived controllers override it to restore their defaults.
        /// </summary>
        public virtual void Reset()
        {
            
        }

        /// <summary>
        /// Synchronized locks on the instance, so the three transaction methods and Refresh never
        /// interleave on the stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void TransactionBegin()
        {
            _backups.Push(CreateBackupInfo());
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void TransactionCancel()
        {
            // An empty stack makes Cancel a no-op.
            if (_backups.Count > 0)
                _backups.Pop()?.Restore();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void TransactionCommit()
        {
            // Discards the newest snapshot without restoring it, which keeps the current values.
            if (_backups.Count > 0)
                _backups.Pop();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Refresh(IntPtr id)
        {
            // A zero handle is ignored; otherwise the task's settings are applied to it.
            if (id != IntPtr.Zero)
                Task?.ApplySetting(id);
        }

        /// <summary>
        /// Deep-clones the preset so later edits to the live preset don't reach the snapshot.
        /// Restore assigns the preset before the size, because the size setter writes into the
        /// current preset's video profile. In the other order the size would land in the preset
        /// that is about to be replaced.
        /// </summary>
        protected virtual IBackupBasic CreateBackupInfo()
        {
            var info = new BackupInfo()
            {
                OutputPreset = OutputPreset.DeepClone(),
                OutputSize = OutputSize,
            };
            return new BackupBasicAction<BackupInfo>(info, x =>
            {
                OutputPreset = x.OutputPreset;
                OutputSize = x.OutputSize;
            });
        }
        private class BackupInfo
        {
            public ProfilePreset OutputPreset { get; set; }
            public Size OutputSize { get; set; }
        }

        /// <summary>
        /// Pairs a snapshot with the delegate that writes it back; Restore does nothing when the
        /// delegate is null.
        /// </summary>
        protected class BackupBasicAction<T> : IBackupBasic
        {
            public BackupBasicAction(T data, Action<T> action)
            {
                Data = data;
                Action = action;
            }

            public T Data { get; }
            public Action<T> Action { get; }
            public void Restore() => Action?.Invoke(Data);
        }

        protected interface IBackupBasic { void Restore(); }
    }
}
