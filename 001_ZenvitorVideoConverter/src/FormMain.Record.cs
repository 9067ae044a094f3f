/*
 * Tracks the form's most recent recording and saves its settings, and sets the captions of the
 * record-list buttons. Assigning a new LastRecord first raises LastRecordChanged, then writes the
 * record type to RecorderConfig. Depending on the type, it also writes the capture rectangle or
 * the audio format. RecordFiles holds the sortable list of recorded files.
 */
using System;
using System.Windows.Forms;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.Utils.Record;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure;
using log4net;
using System.Drawing;
using Microsoft.Win32;
using Zenvitor.ScreenRecorder;
using Zenvitor.CommUtilities;
using System.Runtime.CompilerServices;


namespace Zenvitor.VideoConverter
{
    partial class FormMain : WFormPlayerBase
    {
        #region Field
        private Zenvitor.ScreenRecorder.IRecord LastRecord
        {
            get { return _lastRecord; }
            // The setter is synchronized on the form instance, so concurrent assignments run one
            // at a time. Assigning the value already held does nothing: no event fires and no
            // config is written.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_lastRecord != value)
                {
                    _lastRecord = value;
                    // Handlers run before RecorderConfig is updated, so during the event they
                    // still read the previous record's saved values. A null value is passed on and
                    // leaves the config untouched.
                    if (LastRecordChanged != null) LastRecordChanged(this, new DataEventArgs<IRecord>(LastRecord));
                    if (LastRecord != null)
                    {
                        var record_type = LastRecord.RecOptions.RecordType;
                        RecorderConfig.RecLastRecordType = (int)record_type;
                        switch (record_type)
                        {
                            case enumRecType.Region:
                            case enumRecType.AroundMouse:
                            case enumRecType.FullScreen:
                                var rect = LastRecord.RecOptions.RecordRect;
                                // Saved as "left,top,width,height": a 640x480 rectangle at
                                // (100,50) becomes "100,50,640,480".
                                RecorderConfig.RecLastRecordRegion = string.Format("{0},{1},{2},{3}",
                                    rect.Left, rect.Top, rect.Width, rect.Height);
                                break;
                            // Audio recordings have no screen area, so the region is cleared and
                            // only the audio format is kept.
                            case enumRecType.Audio:
                                RecorderConfig.RecLastRecordRegion = "";
                                RecorderConfig.RecLastRecordAudioFormat = LastRecord.RecOptions.AudioFormat;
                                break;
                            default:
                                RecorderConfig.RecLastRecordRegion = "";
                                break;
                        }

                    }
                }
            }
        }
        public SortableBindingList<VideoRecordFile> RecordFiles { get; private set; }
        #endregion

        #region Event
        private event EventHandler<DataEventArgs<bool>> OnDoRecord;
        private event EventHandler<DataEventArgs<IRecord>> LastRecordChanged;
        #endregion


        #region Load Lang
        /// <summary>
        /// Each button caption is looked up by key through Lang.Get.
        /// </summary>
        private void LoadTextRecord()
        {
            btRemoveSelectedRecord.Text = Lang.Get("remove_selected", false, false);
            btConvertRecord.Text = Lang.Get("convert", false, false);
            btOpenFolder.Text = Lang.Get("open_folder", false, false);
            btPlayRecord.Text = Lang.Get("play", false, false);
        }
        #endregion
    }
}
