/*
 * Runs a single modal editing window for one ConversionTask and keeps edits only when the user
 * confirms with OK. Edit checks that the task can be edited, closes the player form, and hooks
 * Load so that Reset receives the task. It then shows the dialog, commits or cancels the task's
 * transaction, and discards the singleton. The remaining handlers drive the shared playback state
 * (Play, Volume, PlayID) from the base class. They also route keys and hooked mouse events to the
 * watermark editors and write the numeric boxes into the task's edit controllers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Model.Controller;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.VideoConverter
{
    /// <summary>
    /// 播放界面类
    /// </summary>
    internal partial class FormEdit : WFormPlayerBase
    {
        private WImageButtonRoundCorner _btSubtitleCharset;
        private WImageButtonRoundCorner _btSubtitleSelectFont;
        private UCComboBoxSubtitleStyles _comboBoxSubtitleStyle;
        private WImagePictureBox _player;
        private WImageRadioButtonRoundCorner _rbSubtitlePositionMiddle;
        private WImageRadioButtonRoundCorner _rbSubtitlePositionTop;
        private WImageTextBox _textBoxSubtitlePath;
        /// <summary>
        /// Dispose releases this timer when disposing is true, so it must be assigned before the
        /// form is disposed.
        /// </summary>
        private System.Timers.Timer _timerRefresh;
        private WUCUpDownTimeDelay _timeSubtitleDelay;
        private WImageTrackBar _trackBarPlay;
        private WImageTrackBar _trackBarVolume;
        private WImageTrackBar _trackBarSubtitlePosition;
        private WImageTrackBar _trackBarSubtitleTransparency;
        // Controls built in OnCreateControl (WFormCut.DesignerEx.cs) that the handlers use.
        private WImagePanel panelUp;
        private WImageCheckBox btMute;
        private WPopup dropDownVolume;
        private WImageButton btPreVideo;
        private System.Timers.Timer timerPreVideo;
        private WImageCheckBox btPlay;
        private WImageButton btNextVideo;
        private System.Timers.Timer timerNextVideo;
        private WImageTableLayoutPanel panelEditButtons;
        private WImageRadioButtonEditTab btEditAdjust;
        private WImageRadioButtonEditTab btEditEffect;
        private WImageRadioButtonEditTab btEditWatermark;
        private WImageRadioButtonEditTab btEditSubtitle;
        private WImagePanel panelEdit;
        private WImageTabControl tabEdit;
        private WUCUpDownTime timeTrimBegin;
        private WUCUpDownTime timeTrimEnd;
        private WUCComboBox<string> comboTrimPreference;
        private WImageCheckBoxRoundCorner btAdjustCrop;
        private WImageTableLayoutPanel panelAdjustTargetRectangle;
        private WUCUpDownInt numberAdjustTargetX;
        private WUCUpDownInt numberAdjustTargetY;
        private WUCUpDownInt numberAdjustTargetW;
        private WUCUpDownInt numberAdjustTargetH;
        private WUCComboBox<string> comboAdjustAspectRatio;
        private WUCUpDownTimeDelay timeAudioDelay;
        private WImageTrackBar trackBarSpeed;
        private WUCUpDownDouble numberSpeed;
        private WImageTrackBar trackBarVolume;
        private WUCUpDownInt numberVolume;
        private WImageLabel lblEffectContrast;
        private WImageTableLayoutPanel panelEditEffectContrast;
        private WImageTrackBar trackBarContrast;
        private WUCUpDownInt numberContrast;
        private WImageLabel lblEffectBrightness;
        private WImageTableLayoutPanel panelEditEffectBrightness;
        private WImageTrackBar trackBarBrightness;
        private WUCUpDownInt numberBrightness;
        private WImageLabel lblEffectSaturation;
        private WImageTableLayoutPanel panelEditEffectSaturation;
        private WImageTrackBar trackBarSaturation;
        private WUCUpDownInt numberSaturation;
        private WImageFlowLayoutPanelStartAreaPage panelListWatermark;
        private WUCUpDownLong numberWatermarkTargetX;
        private WUCUpDownLong numberWatermarkTargetY;
        private WUCUpDownLong numberWatermarkTargetW;
        private WUCUpDownLong numberWatermarkTargetH;
        private WImageTrackBar trackBarWatermarkTransparency;
        private WImageButtonRoundCorner btSubtitleSearch;
        private WImageLabel lblSubtitleStyle;
        private WImageLabel lblSubtitleTransparencyCaption;
        private WImageLabel lblSubtitleTransparency0;
        private WImageLabel lblSubtitleTransparency100;
        private WImageLabel lblSubtitlePositionCaption;
        private WImageLabel lblSubtitlePosition0;
        private WImageLabel lblSubtitlePosition100;
        private WImageRadioButtonRoundCorner rbSubtitlePositionBottom;
        private const string KeyTrim = "Trim";
        private const string KeyAdjust = "Adjust";
        private const string KeyEffect = "Effect";
        private const string KeyWatermark = "Watermark";
        private const string KeySubtitle = "Subtitle";

        /// <summary>
        /// The base player class works through these overrides, so playback draws into _player and
        /// uses these track bars for position and volume.
        /// </summary>
        public override PictureBox Player
        {
            get { return _player; }
        }

        public override WImageTrackBar TrackBarPlay
        {
            get { return _trackBarPlay; }
        }

        public override WImageTrackBar TrackBarVolume
        {
            get { return _trackBarVolume; }
        }

        protected override Size DefaultSize
        {
            get
            {
                return new Size(1080, 700);
            }
        }
        /// <summary>
        /// Matches the MinimumSize set in the constructor, 950 by 640.
        /// </summary>
        protected override Size DefaultMinimumSize
        {
            get
            {
                return new Size(950, 640);
            }
        }

        /// <summary>
        /// ProcessDialogKey raises this with the pressed keys when a watermark mask or watermark
        /// item should take them. The null-conditional invoke makes a missing handler a no-op.
        /// </summary>
        private event KeyEventHandler DialogKeyPress = null;

#pragma warning disable 67
        public event EventHandler Done;
#pragma warning restore 67

        #region 窗口实现

        #region 静态部分
        /// <summary>
        /// Null until Instance first builds the form, and null again after Close.
        /// </summary>
        private static FormEdit instance { get; set; }

        public static FormEdit Instance
        {
            // For a static member, Synchronized locks on the type, so two threads reading Instance
            // at once cannot each build a form.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                var result = instance;
                if (result == null)
                {
                    result = new FormEdit();
                    instance = result;
                }
                return result;
            }
        }

        /// <summary>
        /// Unlike Instance, this never creates a form; it does nothing when none exists.
        /// </summary>
        public static void TryShow()
        {
            var obj = instance;
            if (obj != null)
            {
                obj.Show();
            }
        }

        /// <summary>
        /// The static field is cleared first, so a later Instance call builds a fresh form. The
        /// local is typed as Form so that obj.Close binds to Form.Close and not to this static
        /// method, which hides it.
        /// </summary>
        public static void Close()
        {
            Form obj = instance;
            instance = null;
            if (obj != null) obj.BeginInvokeIfRequired(new Action(obj.Close));
        }

        /// <summary>
        /// Returns without showing anything when the task is null, is waiting, converting or
        /// suspended, or when either conversion event on ConversionParameter.Instance is set.
        /// </summary>
        public static void Edit(FormMain owner, ConversionTask task)
        {
            if (task == null) return;
            var state = task.State;
            if (state == TaskState.Waiting
                || state == TaskState.Converting
                || state == TaskState.ConvertSuspend) return;
            if (ConversionParameter.Instance.InitializeEvent != null
                || ConversionParameter.Instance.ConvertEvent != null) return;

            FormPlayer.Close();
            if (owner != null) owner.Play = null;
            // Because Close discards the form after each dialog, every Edit call subscribes this
            // handler on a new form, so it runs once.
            Instance.Load += (sender, args) => ((FormEdit)sender).Reset(task);
            // ShowDialog blocks until the form closes; ConversionTask is the one Reset assigned
            // during Load. OK commits the task's transaction and any other result cancels it. The
            // owner falls back to Program.MainForm when none is given.
            if (Instance.ShowDialog(owner ?? Program.MainForm) == DialogResult.OK) Instance.ConversionTask.TransactionCommit();
            else Instance.ConversionTask.TransactionCancel();
            Close();
        }
        #endregion

        /// <summary>
        /// Private so that forms are made only through Instance.
        /// </summary>
        private FormEdit()
        {
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(48, 56, 66);
            MinimumSize = new Size(950, 640);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timerRefresh.Dispose();
            }

            base.Dispose(disposing);
        }

        private void Reset(ConversionTask task)
        {
            // Stops any earlier playback before the task changes.
            Play = null;
            ConversionTask = task;
            var fileName = ConversionTask == null ? null : Path.GetFileName(ConversionTask.FilePath);
            // The separator appears only with a file name, e.g. a path ending in clip.mp4 gives
            // the localized "edit" text, then " - clip.mp4"; a null task gives the bare text.
            Text = $"{Lang.Get("edit")}{(string.IsNullOrEmpty(fileName) ? string.Empty : " - ")}{fileName}";
            PerformLayout();
            Refresh();
        }
        #endregion

        #region 播放器救星

        protected override void OnPlayerCloseEvent(bool isNormal)
        {
            base.OnPlayerCloseEvent(isNormal);
            // Only an abnormal player close is logged; a normal close just runs the base handling.
            if (!isNormal) Log.E("VideoPlay Error (edit)");
        }

        /// <summary>
        /// Play is tri-state. The watermark mask stored in _player.Tag is shown when Play goes from
        /// null to a value and hidden when it returns to null. Switching between true and false
        /// leaves the mask as it is.
        /// </summary>
        protected override void OnPlayChanged(bool? oldValue, bool? newValue)
        {
            base.OnPlayChanged(oldValue, newValue);
            var box = _player.Tag as WFormWatermarksMask;
            if (box != null)
            {
                if (!oldValue.HasValue && newValue.HasValue) box.Show();
                else if (oldValue.HasValue && !newValue.HasValue) box.Hide();
            }
        }
        #endregion

        protected override bool ProcessDialogKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Space:
                    {
                        var wuc = ActiveControl as WUCItemWatermark;
                        // Space is left to the base class, so it can type or step, when focus is
                        // in a TextBox, a WUCUpDownLong or a watermark item that is editing.
                        if (!(ActiveControl is TextBox || ActiveControl is WUCUpDownLong)
                            && (wuc == null || !wuc.Editing))
                        {
                            var box = _player.Tag as WFormWatermarksMask;
                            // Play is bool?, and the lifted ! keeps null as null, so Space does
                            // nothing here while Play is null.
                            if ((box != null && box.Active) || (wuc != null && !wuc.Editing)) DialogKeyPress?.Invoke(this, new KeyEventArgs(keyData));
                            else Play = !Play;
                            // Returning true consumes the key so it does not also press the
                            // focused button.
                            return true;
                        }
                    }
                    break;
                case Keys.Delete:
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.Up | Keys.Shift:
                case Keys.Down | Keys.Shift:
                case Keys.Left | Keys.Shift:
                case Keys.Right | Keys.Shift:
                    {
                        var box = _player.Tag as WFormWatermarksMask;
                        if (box != null)
                        {
                            // Keys go to watermark handling only when the mask is active or a
                            // watermark item has focus.
                            if (box.Active || ActiveControl is WUCItemWatermark) DialogKeyPress?.Invoke(this, new KeyEventArgs(keyData));
                        }
                        // These keys are consumed even with no mask, so arrows never move focus
                        // between controls in this form.
                        return true;
                    }
            }
            return base.ProcessDialogKey(keyData);
        }

        #region 动态添加控件至指定位置

        #region 低级鼠标钩子截取未注册的消息

        /// <summary>
        /// Typed to match the three OnMouseHookerWatermark handlers below, whose event args carry
        /// screen coordinates.
        /// </summary>
        private MouseEventHandler mouseHookerWatermarkOnMouseMove;
        private MouseEventHandler mouseHookerWatermarkOnMouseDown;
        private MouseEventHandler mouseHookerWatermarkOnMouseUp;
        #endregion

        #endregion

        #region 布局的事件处理

        private void OnTimerRefreshElapsed(object sender, System.Timers.ElapsedEventArgs args)
        {
            // Repaints the top panel on each tick.
            panelUp.Refresh();
        }

        /// <summary>
        /// Sets the mute tooltip as a side effect of the conversion, then clears args.Value so the
        /// converted value passed on is null.
        /// </summary>
        private void MuteChanged(object sender, ConvertEventArgs args)
        {
            ToolTip.SetToolTip(btMute, Convert.ToBoolean(args.Value) ? Lang.Get("unmute") : Lang.Get("mute"));
            args.Value = null;
        }

        /// <summary>
        /// Closes caused by clicks or focus changes are cancelled while the cursor is over the mute
        /// button, so clicking the button does not close the popup it keeps open. Focus then
        /// returns to the volume bar.
        /// </summary>
        private void OnDropDownVolumeClosing(object sender, ToolStripDropDownClosingEventArgs args)
        {
            var reason = args.CloseReason;
            switch (reason)
            {
                case ToolStripDropDownCloseReason.AppFocusChange:
                case ToolStripDropDownCloseReason.AppClicked:
                case ToolStripDropDownCloseReason.ItemClicked:
                    var r = btMute.Parent.RectangleToScreen(btMute.Bounds);
                    // Gives a 2-pixel margin, e.g. a button at screen (100,200) sized 24 by 24
                    // tests (98,198) sized 28 by 28.
                    r.Inflate(2, 2);
                    if (r.Contains(Cursor.Position))
                    {
                        args.Cancel = true;
                        _trackBarVolume.Focus();
                    }
                    break;
            }
        }

        private void OnMuteClick(object sender, EventArgs args)
        {
            var cb = sender as WImageCheckBox;
            if (cb != null)
            {
                if (!dropDownVolume.Visible)
                {
                    // Centres the popup over the button horizontally, e.g. a 24-wide button and a
                    // 30-wide bar give an x offset of -3.
                    dropDownVolume.Show(cb, new Point((cb.Width - _trackBarVolume.Width) / 2, 0), ToolStripDropDownDirection.AboveRight);
                }

                if (cb.Checked)
                {
                    // The pre-mute volume is kept in the button's Tag for the restore below.
                    cb.Tag = Volume;
                    Volume = 0;
                }
                else
                {
                    // Convert.ToInt32(null) is 0, so unchecking before any mute stored a value
                    // sets the volume to 0.
                    Volume = Convert.ToInt32(cb.Tag);
                }

                _trackBarVolume.Focus();
            }
        }

        /// <summary>
        /// Hovering opens the volume popup only while this form is the foreground window and the
        /// popup is not already open.
        /// </summary>
        private void OnMuteMouseEnter(object sender, EventArgs args)
        {
            var cb = sender as WImageCheckBox;
            if (cb != null)
            {
                var form = cb.FindForm();
                var fg = NativeMethods.GetForegroundWindow();
                if (form != null && form.Handle == fg && !dropDownVolume.Visible)
                {
                    dropDownVolume.Show(cb, new Point((cb.Width - _trackBarVolume.Width) / 2, 0), ToolStripDropDownDirection.AboveRight);
                }
            }
        }

        /// <summary>
        /// Hold-to-rewind: the counter in btPreVideo.Tag counts the first three ticks as a delay.
        /// From the fourth tick on, each tick seeks back another 5 seconds. A null Tag counts as 0.
        /// </summary>
        private void OnTimerPreVideoElapsed(object sender, System.Timers.ElapsedEventArgs args)
        {
            var count = Convert.ToInt32(btPreVideo.Tag);
            if (count < 3) btPreVideo.Tag = ++count;
            else
            {
                if (PlayID != IntPtr.Zero)
                {
                    // The target is clamped at 0, e.g. a position of 3.2 s seeks to 0. Playback
                    // resumes only when paused (false), not when stopped (null).
                    MediaLib.Seek(PlayID, (CurrentDuration.TotalSeconds - 5d).EnsureRange(0, double.MaxValue));
                    if (Play == false)
                    {
                        Play = true;
                    }
                }
            }
        }

        /// <summary>
        /// Seeks back once right away, then starts the repeat timer that OnTimerPreVideoElapsed
        /// handles.
        /// </summary>
        private void OnPreVideoMouseDown(object sender, MouseEventArgs args)
        {
            if (PlayID != IntPtr.Zero)
            {
                MediaLib.Seek(PlayID, (CurrentDuration.TotalSeconds - 5d).EnsureRange(0, double.MaxValue));
                if (Play == false)
                {
                    Play = true;
                }
            }
            timerPreVideo.Start();
        }

        private void OnPreVideoMouseUp(object sender, MouseEventArgs args)
        {
            // Stopping the timer and zeroing the counter gives the next press the same three-tick
            // delay.
            timerPreVideo.Stop();
            btPreVideo.Tag = 0;
        }

        private void OnPlayTextFormat(object sender, ConvertEventArgs args)
        {
            // Same pattern as MuteChanged: sets the play or pause tooltip, then nulls the value
            // passed on.
            ToolTip.SetToolTip(btPlay, Convert.ToBoolean(args.Value) ? Lang.Get("pause") : Lang.Get("play"));
            args.Value = null;
        }

        /// <summary>
        /// Mirrors OnTimerPreVideoElapsed, stepping forward 5 seconds once the three-tick delay has
        /// passed.
        /// </summary>
        private void OnTimerNextVideoElapsed(object sender, System.Timers.ElapsedEventArgs args)
        {
            var count = Convert.ToInt32(btNextVideo.Tag);
            if (count < 3) btNextVideo.Tag = ++count;
            else
            {
                if (PlayID != IntPtr.Zero)
                {
                    // Only the lower bound is clamped here; the upper limit of the seek is left to
                    // MediaLib.
                    MediaLib.Seek(PlayID, (CurrentDuration.TotalSeconds + 5d).EnsureRange(0, double.MaxValue));
                    if (Play == false)
                    {
                        Play = true;
                    }
                }
            }
        }

        /// <summary>
        /// Seeks forward once right away, then starts timerNextVideo for repeats while held.
        /// </summary>
        private void OnNextVideoMouseDown(object sender, MouseEventArgs args)
        {
            if (PlayID != IntPtr.Zero)
            {
                MediaLib.Seek(PlayID, (CurrentDuration.TotalSeconds + 5d).EnsureRange(0, double.MaxValue));
                if (Play == false)
                {
                    Play = true;
                }
            }
            timerNextVideo.Start();
        }

        /// <summary>
        /// Resets the hold counter for the next press.
        /// </summary>
        private void OnNextVideoMouseUp(object sender, MouseEventArgs args)
        {
            timerNextVideo.Stop();
            btNextVideo.Tag = 0;
        }

        /// <summary>
        /// Grows tabEdit by the gap between its client and display rectangles, so the display area
        /// fills panelEdit and the headers and borders fall outside it. For example, a 400 by 300
        /// panel and a display rectangle inset (4,26,4,4) give tab bounds LTRB (-4,-26,404,304).
        /// Failures are logged, not thrown.
        /// </summary>
        private void OnShownTabEdit(object sender, EventArgs args)
        {
            try
            {
                var rpe = panelEdit.ClientRectangle;
                var rte = tabEdit.ClientRectangle;
                var rtd = tabEdit.DisplayRectangle;
                tabEdit.Bounds = Rectangle.FromLTRB(rpe.Left + rte.Left - rtd.Left, rpe.Top + rte.Top - rtd.Top, rpe.Right + rte.Right - rtd.Right, rpe.Bottom + rte.Bottom - rtd.Bottom);
            }
            catch (Exception e)
            {
                Log.E(e);
            }
        }

        private void OnAdjustTargetValueChanged(object sender, DataEventArgs<int> args)
        {
            // Rebuilds the whole crop rectangle from all four boxes on any change, in the boxes'
            // own integer units.
            ConversionTask.EditAdjustController.CropRect = new Rectangle(numberAdjustTargetX.Value, numberAdjustTargetY.Value, numberAdjustTargetW.Value, numberAdjustTargetH.Value);
        }

        private void OnAdjustTargetResetClick(object sender, EventArgs args)
        {
            // The capture mask lives in btAdjustCrop.Tag; with no mask open, reset does nothing.
            var mask = btAdjustCrop.Tag as WFormCaptureMask;
            if (mask != null) mask.ResetTargetRectangle();
        }

        private void OnWatermarkTargetValueChanged(object sender, DataEventArgs<long> args)
        {
            var c = ConversionTask.EditWatermarkController;
            var watermark = c.CurrentWatermark;
            var size = c.OutputSize;
            if (watermark != null && size.Width > 0 && size.Height > 0)
            {
                // Stores the place as fractions of the output size, with float casts to avoid
                // integer division. For example, on 1280 by 720 output, X 640, Y 360, W 128, H 72
                // give (0.5, 0.5, 0.1, 0.1). The size check above keeps these divisions finite.
                watermark.Rectangle = new RectangleF((float)numberWatermarkTargetX.Value / size.Width, (float)numberWatermarkTargetY.Value / size.Height, (float)numberWatermarkTargetW.Value / size.Width, (float)numberWatermarkTargetH.Value / size.Height);
                // A typed place stays as a dragged one does.
                watermark.IsSetRectangle = true;
                // Notifies the controller's listeners that the current watermark changed, so views
                // bound to it can redraw.
                c.OnPropertyChanged("CurrentWatermark");
            }
        }

        /// <summary>
        /// Turns hooked mouse moves into hover enter and leave events for watermark items. The
        /// handle and dispose checks let hook calls arriving during teardown pass harmlessly.
        /// </summary>
        private void OnMouseHookerWatermarkMouseMove(object sender, MouseEventArgs args)
        {
            if (IsHandleCreated && !Disposing && !IsDisposed)
            {
                var p = panelListWatermark;
                if (p != null && p.IsHandleCreated && p.Visible && !p.Disposing && !p.IsDisposed)
                {
                    var pointToParent = p.PointToClient(args.Location);
                    var item = p.Controls.OfType<WUCItemWatermark>().FirstOrDefault(i => i.Bounds.Contains(pointToParent));
                    if (item != null && item.IsHandleCreated && !item.Disposing && !item.IsDisposed)
                    {
                        // An item can extend past the panel's visible client area, so the pointer
                        // must be inside both the item and the panel to count as hovering.
                        var checkA = item.ClientRectangle.Contains(item.PointToClient(args.Location));
                        var checkB = p.ClientRectangle.Contains(pointToParent);
                        if (item.MouseEntered && !(checkA && checkB))
                        {
                            item.InvokeMouseLeave(EventArgs.Empty);
                        }
                        else if (!item.MouseEntered && checkA && checkB)
                        {
                            item.InvokeMouseEnter(EventArgs.Empty);
                            // After one item gets enter, any other item still marked entered gets
                            // leave, so at most one stays hovered.
                            p.Controls.OfType<WUCItemWatermark>().Where(i => i != item && i.MouseEntered).ForEach(i => i.InvokeMouseLeave(EventArgs.Empty));
                        }
                    }
                    else p.Controls.OfType<WUCItemWatermark>().Where(i => i.MouseEntered).ForEach(i => i.InvokeMouseLeave(EventArgs.Empty));
                }
            }
        }

        /// <summary>
        /// Forwards a hooked mouse press to the watermark item under it, only when the point lies
        /// in both the panel and the item.
        /// </summary>
        private void OnMouseHookerWatermarkMouseDown(object sender, MouseEventArgs args)
        {
            if (IsHandleCreated && !Disposing && !IsDisposed)
            {
                var p = panelListWatermark;
                if (p != null && p.IsHandleCreated && p.Visible && !p.Disposing && !p.IsDisposed)
                {
                    var pointToParent = p.PointToClient(args.Location);
                    if (p.ClientRectangle.Contains(pointToParent))
                    {
                        var item = p.Controls.OfType<WUCItemWatermark>().FirstOrDefault(i => i.Bounds.Contains(pointToParent));
                        if (item != null && item.IsHandleCreated && !item.Disposing && !item.IsDisposed)
                        {
                            var pointOnClient = item.PointToClient(args.Location);
                            if (item.ClientRectangle.Contains(pointOnClient))
                            {
                                // The hook gives screen coordinates, so a new MouseEventArgs is
                                // built with the point in the item's client coordinates.
                                item.InvokeMouseDown(new MouseEventArgs(args.Button, args.Clicks, pointOnClient.X, pointOnClient.Y, args.Delta));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as OnMouseHookerWatermarkMouseDown, delivering the release to the item
        /// under the pointer.
        /// </summary>
        private void OnMouseHookerWatermarkMouseUp(object sender, MouseEventArgs args)
        {
            if (IsHandleCreated && !Disposing && !IsDisposed)
            {
                var p = panelListWatermark;
                if (p != null && p.IsHandleCreated && p.Visible && !p.Disposing && !p.IsDisposed)
                {
                    var pointToParent = p.PointToClient(args.Location);
                    if (p.ClientRectangle.Contains(pointToParent))
                    {
                        var item = p.Controls.OfType<WUCItemWatermark>().FirstOrDefault(i => i.Bounds.Contains(pointToParent));
                        if (item != null && item.IsHandleCreated && !item.Disposing && !item.IsDisposed)
                        {
                            var pointOnClient = item.PointToClient(args.Location);
                            if (item.ClientRectangle.Contains(pointOnClient))
                            {
                                item.InvokeMouseUp(new MouseEventArgs(args.Button, args.Clicks, pointOnClient.X, pointOnClient.Y, args.Delta));
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
