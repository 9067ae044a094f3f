/*
 * Gives the main form a sortable list of found video downloaders and a private preferences-changed
 * event.
 */
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.WControl;
using System;

namespace Zenvitor.VideoConverter
{
    internal partial class FormMain : WFormPlayerBase
    {
        /// <summary>
        /// Only FormMain can replace this list; other code can only read it.
        /// </summary>
        public SortableBindingList<VideoDownloader> FoundVideos { get; private set; }
        /// <summary>
        /// Private, so only FormMain code can subscribe to or raise it.
        /// </summary>
        private event EventHandler PreferencesChanged;
    }
}
