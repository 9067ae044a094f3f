/*
 * Manages the ordered, selectable list of watermarks for a task, together with a Transparency
 * value tied to the selected one. List changes and selection moves become property notifications.
 * InnerOnPropertyChanged copies the selected watermark's transparency into Transparency on
 * selection, and writes Transparency back into the watermark when it changes. Adding places new
 * watermarks at the head and selects them, moving keeps the selection on the moved item, and
 * CreateBackupInfo snapshots the list so a restore can replace it.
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
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.VideoConverter.Model.Controller
{
    class EditWatermarkController : EditController
    {

        public EditWatermarkController(Func<ConvertTask> getTask)
            : base(getTask)
        {
            Watermarks = new SelectableList<Watermark> {IsPreserveIndex = true};
            Watermarks.CollectionChanged += (sender, args) => OnPropertyChanged("Watermarks");
            Watermarks.SelectedChanged += (sender, args) => OnPropertyChanged("CurrentWatermark");

            OnPropertyChanged("Watermarks");

        }



        public override void Reset()
        {
            SetWatermarks(null);
        }

        #region Property



        public SelectableList<Watermark> Watermarks { get; }
        public Watermark CurrentWatermark
        {
            get { return Watermarks.Current; }
            set { Watermarks.Current = value; }
        }

        private bool _isEnabledMaskEditing;

        public bool IsEnabledMaskEditing
        {
            get { return _isEnabledMaskEditing; }
            set { SetProperty(ref _isEnabledMaskEditing, value); }
        }

        private int _transparency;

        public int Transparency
        {
            get { return _transparency; }
            set { SetProperty(ref _transparency, value); }
        }


        protected override void InnerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.InnerOnPropertyChanged(sender, args);
            switch (args.PropertyName)
            {
                case "CurrentWatermark":
                    if (CurrentWatermark != null)
                    {
                        // Selecting a watermark loads its own transparency into the controller
                        // value.
                        Transparency = CurrentWatermark.Transparency;
                    }
                    break;
                case "Transparency":
                    if (CurrentWatermark != null)
                    {
                        // The write-back changes the watermark in place, so CurrentWatermark is
                        // raised to signal that the selected item changed.
                        CurrentWatermark.Transparency = Transparency;
                        OnPropertyChanged("CurrentWatermark");
                    }
                    break;
            }
        }


        #endregion

        private void SetCurrentWatermark(Watermark watermark)
        {
            var w = CurrentWatermark;
            // When the watermark is already current, selection is not reassigned; the notification
            // is raised instead so dependents such as the Transparency reload still run.
            if (!ReferenceEquals(w, watermark))
            {
                CurrentWatermark = watermark;
            }
            else
            {
                OnPropertyChanged("CurrentWatermark");
            }
        }

        private void SetWatermarks(IEnumerable<Watermark> watermarks)
        {
            Watermarks.Clear();
            AddWatermarks(false, watermarks != null ? watermarks.ToArray() : null);
        }

        private void AddWatermarks(bool insertToHead = false, params Watermark[] watermarks)
        {
            if (insertToHead)
            {
                ((watermarks ?? new Watermark[0]).Reverse()).ForEach(watermark => Watermarks.Insert(0, watermark));
            }
            else
            {
                Watermarks.AddRange(watermarks ?? new Watermark[0]);
            }
            // Selects the list's first item: the first new one when inserting at the head, but the
            // existing first item when appending.
            SetCurrentWatermark(Watermarks.FirstOrDefault());
        }

        private void RemoveWatermarks(params Watermark[] watermarks)
        {
            if (!watermarks.IsNullOrEmpty())
            {
                watermarks.ForEach(watermark => Watermarks.Remove(watermark));

                // Raised after removal so values that depend on the selection are refreshed.
                OnPropertyChanged("CurrentWatermark");
            }
        }

        public void MoveUpCurrentWatermark()
        {
            var index = Watermarks.Index;
            // The watermark is captured before the move and reselected after it, so the selection
            // follows the item to its new slot.
            var arrow = CurrentWatermark;
            if (index.Between(0, Watermarks.Count))
            {
                Watermarks.Move(index, index - 1);
                SetCurrentWatermark(arrow);
            }
        }

        public void MoveDownCurrentWatermark()
        {
            var index = Watermarks.Index;
            var arrow = CurrentWatermark;
            if (index.Between(-1, Watermarks.Count - 1))
            {
                Watermarks.Move(index, index + 1);
                SetCurrentWatermark(arrow);
            }
        }

        public void AddWatermarkImage(string fileName)
        {
            // Image watermarks carry the image path in Text and start sized to OutputSize; the new
            // one goes to the head and becomes selected.
            AddWatermarks(true, new Watermark
            {
                Type = WatermarkType.Image,
                InitialSize = OutputSize,
                Text = fileName
            });
        }

        public void AddWatermarkText()
        {
            // An existing text watermark with empty text is reused and selected instead of adding
            // another; the ?. check skips null entries.
            var emptyTextWatermark = Watermarks.FirstOrDefault(watermark => watermark?.Type == WatermarkType.Text && string.IsNullOrEmpty(watermark.Text));
            if (emptyTextWatermark == null)
            {
                AddWatermarks(true, new Watermark
                {
                    Type = WatermarkType.Text,
                    InitialSize = OutputSize
                });
            }
            else
            {
                SetCurrentWatermark(emptyTextWatermark);
            }
        }

        public void RemoveCurrentWatermark()
        {
            RemoveWatermarks(CurrentWatermark);
        }

        protected override IBackupBasic CreateBackupInfo()
        {
            // Restoring replaces the list with the snapshot through SetWatermarks, which selects
            // its first watermark.
            return new BackupBasicAction<BackupInfo>(new BackupInfo
            {
                Watermarks = Watermarks.ToArray().DeepClone()
            }, info =>
            {
                SetWatermarks(info.Watermarks);
            });
        }

        class BackupInfo
        {
            public Watermark[] Watermarks { get; set; }
        }
    }
}
