/*
 * Holds music tracks for data binding, each with a path and a duration, in a sortable list that
 * can keep the track files locked while they are listed.
 */
using System;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Mvvm.Observable;
using Zenvitor.Infrastructure.SystemEx;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Zenvitor.VideoConverter.Component;
using Newtonsoft.Json;

namespace Zenvitor.VideoConverter.Model
{
    [Serializable]
    internal class MvMisicSortableBindingList : SortableBindingList<MvMusic>
    {
        /// <summary>
        /// When set, every file path in the list holds a file lock for as long as its item stays in
        /// the list.
        /// </summary>
        private readonly bool _lockFile;

        public MvMisicSortableBindingList(bool lockFile = false)
        {
            _lockFile = lockFile;
        }

        /// <summary>
        /// Position of the current track in the list, -1 when none is current.
        /// </summary>
        public int Index { get; set; } = -1;

        /// <summary>
        /// Locks are released before base.ClearItems empties Items, while the items can still be
        /// reached.
        /// </summary>
        protected override void ClearItems()
        {
            if (_lockFile)
            {
                Items.ForEach(s => s.Path.ReleaseFileLock());
            }
            base.ClearItems();
        }

        /// <summary>
        /// The lock is taken only after the base insert has succeeded.
        /// </summary>
        protected override void InsertItem(int index, MvMusic item)
        {
            base.InsertItem(index, item);
            if (_lockFile)
            {
                item.Path.AcquireFileLock();
            }
        }

        /// <summary>
        /// The item is read by index before base.RemoveItem removes it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (_lockFile)
            {
                this.Items[index].Path.ReleaseFileLock();
            }
            base.RemoveItem(index);
        }
    }

    /// <summary>
    /// Each setter raises a change notification so bound views follow edits.
    /// </summary>
    [Serializable]
    internal class MvMusic : BindableBase
    {
        private long _duration;
        private string _path;

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                OnPropertyChanged(() => this.Path);
            }
        }

        public long Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged(() => this.Duration);
            }
        }
    }
}
