using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Controls;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Model.Controller;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoEditor.Helper;
using Timer = System.Timers.Timer;

namespace Zenvitor.VideoConverter
{
    internal partial class FormEdit : WFormPlayerBase
    {
        #region 窗口实现

        #region 静态部分
        private static FormEdit instance { get; set; }

        public static FormEdit Instance
        {
            // Synchronized on a static accessor locks on the type. Concurrent first calls
            // therefore create only one form.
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

        public static void TryShow()
        {
            var obj = instance;
            if (obj != null)
            {
                obj.Show();
            }
        }

        public static void Close()
        {
            Form obj = instance;
            // The field is cleared before the close is queued, so a call to Instance made after
            // this point gets a new form rather than the closing one.
            instance = null;
            // The close is marshalled to the form's thread, so this may be called from any thread.
            if (obj != null) obj.BeginInvokeIfRequired(new Action(obj.Close));
        }

        public static void Edit(FormMain owner, ConversionTask task)
        {
            if (task == null) return;
            var state = task.State;
            // Tasks that are queued, converting or suspended mid-conversion are not opened for
            // editing. The method then returns without committing or cancelling anything.
            if (state == TaskState.Waiting
                || state == TaskState.Converting
                || state == TaskState.ConvertSuspend) return;
            // A pending initialize or convert event also blocks editing, so the task is never
            // edited while the conversion engine is working on it.
            if (ConversionParameter.Instance.InitializeEvent != null
                || ConversionParameter.Instance.ConvertEvent != null) return;

            // The standalone player is closed and the main window's playback stopped, which leaves
            // this form as the only player.
            FormPlayer.Close();
            if (owner != null) owner.Play = null;
            // This is subscribed before ShowDialog so that Reset binds the task before the first
            // layout and paint.
            Instance.Load += (sender, args) => ((FormEdit)sender).Reset(task);
            // ShowDialog blocks until the window closes. OK commits every edit to the task, and
            // any other result rolls all of them back.
            if (Instance.ShowDialog(owner ?? Program.MainForm) == DialogResult.OK) Instance.ConversionTask.TransactionCommit();
            else Instance.ConversionTask.TransactionCancel();
            // Close clears the static instance, so the next Edit builds a fresh form and its Load
            // handler is subscribed only once.
            Close();
        }
        #endregion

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
                // The refresh timer is created in InitializeControls2 and released here with the
                // form.
                _timerRefresh.Dispose();
            }

            base.Dispose(disposing);
        }

        private void Reset(ConversionTask task)
        {
            // Playback is stopped before the task is switched, so the old media never plays
            // against the new task's settings.
            Play = null;
            ConversionTask = task;
            var fileName = ConversionTask == null ? null : Path.GetFileName(ConversionTask.FilePath);
            // The title is "edit - name". The separator is dropped when there is no file name.
            Text = $"{Lang.Get("edit")}{(string.IsNullOrEmpty(fileName) ? string.Empty : " - ")}{fileName}";
            PerformLayout();
            Refresh();
        }
        #endregion

        #region 播放器救星

        protected override void OnPlayerCloseEvent(bool isNormal)
        {
            base.OnPlayerCloseEvent(isNormal);
            if (!isNormal) Log.E("VideoPlay Error (edit)");
        }

        protected override void OnPlayChanged(bool? oldValue, bool? newValue)
        {
            base.OnPlayChanged(oldValue, newValue);
            var box = _player.Tag as WFormWatermarksMask;
            if (box != null)
            {
                // The watermark mask appears only when playback goes from no state to some state,
                // and hides on the reverse. Toggling between play and pause leaves it alone.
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
                        // Space is left to text boxes, number boxes and a watermark item being
                        // edited, so typing a space never toggles playback.
                        if (!(ActiveControl is TextBox || ActiveControl is WUCUpDownLong)
                            && (wuc == null || !wuc.Editing))
                        {
                            var box = _player.Tag as WFormWatermarksMask;
                            // While the watermark mask is active or a watermark item has focus,
                            // Space goes to the watermark handlers instead of play/pause.
                            if ((box != null && box.Active) || (wuc != null && !wuc.Editing)) DialogKeyPress?.Invoke(this, new KeyEventArgs(keyData));
                            else Play = !Play;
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
                            // Arrow and Delete keys are forwarded only when a watermark is being
                            // manipulated. Shift arrives combined in the key data for larger
                            // steps.
                            if (box.Active || ActiveControl is WUCItemWatermark) DialogKeyPress?.Invoke(this, new KeyEventArgs(keyData));
                        }
                        // Delete and the arrow keys are always consumed, even when nothing handles
                        // them, so they never move focus between controls.
                        return true;
                    }
            }
            return base.ProcessDialogKey(keyData);
        }

        #region 动态添加控件至指定位置

        #region 低级鼠标钩子截取未注册的消息

        private MouseEventHandler mouseHookerWatermarkOnMouseMove;
        private MouseEventHandler mouseHookerWatermarkOnMouseDown;
        private MouseEventHandler mouseHookerWatermarkOnMouseUp;
        #endregion

        private PropertyChangedEventHandler editTrimControllerOnPropertyChanged;
        private PropertyChangedEventHandler editAdjustControllerOnPropertyChanged;
        private PropertyChangedEventHandler editEffectControllerOnPropertyChanged;
        private PropertyChangedEventHandler editWatermarkControllerOnPropertyChanged;
        private PropertyChangedEventHandler editSubtitleControllerOnPropertyChanged;

        #endregion

        private void InitializeControls2()
        {
            #region 动态添加控件至指定位置

            #region 播放器

            // At 30 refreshes per second the interval is 1000/30, about 33.3 ms.
            _timerRefresh = new Timer(1000d / 30d);
            _timerRefresh.Enabled = true;
            _timerRefresh.Elapsed += (sender, args) => panelUp.Refresh();

            ToolTip.SetToolTip(base.btMute, Lang.Get("mute"));
            base.btMute.ConvertingBinding += (sender, args) =>
            {
                ToolTip.SetToolTip(btMute, Convert.ToBoolean(args.Value) ? Lang.Get("unmute") : Lang.Get("mute"));
                args.Value = null;
            };
            dropDownVolume.Closing += (sender, args) =>
                {
                    var reason = args.CloseReason;
                    switch (reason)
                    {
                        case ToolStripDropDownCloseReason.AppFocusChange:
                        case ToolStripDropDownCloseReason.AppClicked:
                        case ToolStripDropDownCloseReason.ItemClicked:
                            // Clicks on the mute button itself would otherwise close the volume
                            // drop-down. The button bounds are grown 2 px on each side to catch
                            // clicks on its edge.
                            var r = btMute.Parent.RectangleToScreen(btMute.Bounds);
                            r.Inflate(2, 2);
                            if (r.Contains(Cursor.Position))
                            {
                                args.Cancel = true;
                                _trackBarVolume.Focus();
                            }
                            break;
                    }
                };
            base.btMute.CheckedChanged += (sender, args) =>
            {
                var cb = sender as WImageCheckBox;
                if (cb != null)
                {
                    if (!dropDownVolume.Visible)
                    {
                        // The volume slider is centred above the button. For example, a 40 px
                        // button and a 20 px slider give an x offset of 10.
                        dropDownVolume.Show(cb, new Point((cb.Width - _trackBarVolume.Width) / 2, 0), ToolStripDropDownDirection.AboveRight);
                    }

                    if (cb.Checked)
                    {
                        // Tag keeps the volume from before muting so that unmuting restores it. If
                        // Tag was never set, Convert.ToInt32(null) gives 0.
                        cb.Tag = Volume;
                        Volume = 0;
                    }
                    else
                    {
                        Volume = Convert.ToInt32(cb.Tag);
                    }

                    _trackBarVolume.Focus();
                }
            };
            btMute.MouseEnter += (sender, args) =>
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
            };
            btPreVideo.Tag = 0;
            timerPreVideo.Elapsed += (sender, args) =>
            {
                // Tag counts timer ticks while the button is held. The first three ticks only
                // count, which acts as a hold delay, and every later tick seeks again.
                var count = Convert.ToInt32(btPreVideo.Tag);
                if (count < 3) btPreVideo.Tag = ++count;
                else
                {
                    if (PlayID != IntPtr.Zero)
                    {
                        // The seek back is clamped at zero. For example, 3 s minus 5 s gives 0 s.
                        MediaLib.Seek(PlayID, (CurrentDuration.TotalSeconds - 5d).EnsureRange(0, double.MaxValue));
                        if (Play == false)
                        {
                            Play = true;
                        }
                    }
                }
            };
            btPreVideo.MouseDown += (sender, args) =>
            {
                if (PlayID != IntPtr.Zero)
                {
                    MediaLib.Seek(PlayID, (CurrentDuration.TotalSeconds - 5d).EnsureRange(0, double.MaxValue));
                    if (Play == false)
                    {
                        Play = true;
                    }
                }
                // The first 5 s step happens right on MouseDown. The timer only drives the repeat
                // while the button is held.
                timerPreVideo.Start();
            };
            btPreVideo.MouseUp += (sender, args) =>
            {
                timerPreVideo.Stop();
                btPreVideo.Tag = 0;
            };
            base.btPlay.ConvertingBinding += (sender, args) =>
            {
                ToolTip.SetToolTip(btPlay, Convert.ToBoolean(args.Value) ? Lang.Get("pause") : Lang.Get("play"));
                args.Value = null;
            };
            btNextVideo.Tag = 0;
            timerNextVideo.Elapsed += (sender, args) =>
            {
                var count = Convert.ToInt32(btNextVideo.Tag);
                if (count < 3) btNextVideo.Tag = ++count;
                else
                {
                    if (PlayID != IntPtr.Zero)
                    {
                        // Only the lower bound is clamped here, so a seek past the end is left to
                        // the player.
                        MediaLib.Seek(PlayID, (CurrentDuration.TotalSeconds + 5d).EnsureRange(0, double.MaxValue));
                        if (Play == false)
                        {
                            Play = true;
                        }
                    }
                }
            };
            btNextVideo.MouseDown += (sender, args) =>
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
            };
            btNextVideo.MouseUp += (sender, args) =>
            {
                timerNextVideo.Stop();
                btNextVideo.Tag = 0;
            };
            #endregion

            #region 编辑区

            panelEdit.Resize += (sender, args) =>
            {
                try
                {
                    var rpe = panelEdit.ClientRectangle;
                    var rte = tabEdit.ClientRectangle;
                    var rtd = tabEdit.DisplayRectangle;
                    // The tab control is enlarged by the gap between its client and display
                    // rectangles, so its page area exactly fills panelEdit. For example, a display
                    // area inset by 4 px on the left puts the tab control at x = -4.
                    tabEdit.Bounds = Rectangle.FromLTRB(rpe.Left + rte.Left - rtd.Left, rpe.Top + rte.Top - rtd.Top, rpe.Right + rte.Right - rtd.Right, rpe.Bottom + rte.Bottom - rtd.Bottom);
                }
                catch (Exception e)
                {
                    Log.E(e);
                }
            };

            #region 冷艳裁剪

            panelAdjustTargetRectangle.RowCount = 3;
            panelAdjustTargetRectangle.ColumnCount = 3;
            numberAdjustTargetX.ValueChanged += (sender, args) =>
                ConversionTask.EditAdjustController.CropRect = new Rectangle(numberAdjustTargetX.Value, numberAdjustTargetY.Value, numberAdjustTargetW.Value, numberAdjustTargetH.Value);
            btAdjustCrop.CheckedChanged += (sender, args) =>
            {
                var mask = btAdjustCrop.Tag as WFormCaptureMask;
                if (mask != null) mask.ResetTargetRectangle();
            };
            panelAdjustTargetRectangle.RowCount = 3;
            panelAdjustTargetRectangle.ColumnCount = 3;
            numberWatermarkTargetX.ValueChanged += (sender, args) =>
            {
                var c = ConversionTask.EditWatermarkController;
                var watermark = c.CurrentWatermark;
                var size = c.OutputSize;
                if (watermark != null && size.Width > 0 && size.Height > 0)
                {
                    // Watermark rectangles are stored as fractions of the output size. For
                    // example, X = 192 on a 1920 px wide output gives 0.1. The zero-size check
                    // keeps the divisions finite.
                    watermark.Rectangle = new RectangleF((float)numberWatermarkTargetX.Value / size.Width, (float)numberWatermarkTargetY.Value / size.Height, (float)numberWatermarkTargetW.Value / size.Width, (float)numberWatermarkTargetH.Value / size.Height);
                    c.OnPropertyChanged("CurrentWatermark");
                }
            };
            #endregion

            #region 冷艳清晰设置

            // The indexes are 0 = no trim, 1 = begin at the current position, 2 = end at the
            // current position and 3 = both times cleared for manual entry. Any other index
            // cancels the change.
            comboTrimPreference.IndexChanging += (sender, args) =>
            {
                switch (comboTrimPreference.SelectedIndex)
                {
                    case 0:
                        timeTrimBegin.Text = null;
                        timeTrimEnd.Text = null;
                        break;
                    case 1:
                        timeTrimBegin.Value = CurrentDuration;
                        timeTrimEnd.Value = null;
                        break;
                    case 2:
                        timeTrimBegin.Value = null;
                        timeTrimEnd.Value = CurrentDuration;
                        break;
                    case 3:
                        timeTrimBegin.Value = null;
                        timeTrimEnd.Value = null;
                        break;
                    default:
                        args.Cancel = true;
                        break;
                }
            };
            #endregion

            #region 冷艳调整
            comboAdjustAspectRatio.IndexChanging += (sender, args) =>
            {
                Size outputSize;
                switch (comboAdjustAspectRatio.SelectedIndex)
                {
                    case 0:
                        // A 0x0 size is the same value used when the controller has no aspect set.
                        outputSize = new Size(0, 0);
                        break;
                    case 1:
                        outputSize = new Size(480, 360);
                        break;
                    case 2:
                        outputSize = new Size(800, 600);
                        break;
                    case 3:
                        outputSize = new Size(960, 540);
                        break;
                    case 4:
                        outputSize = new Size(1200, 675);
                        break;
                    default:
                        args.Cancel = true;
                        outputSize = new Size(0, 0);
                        break;
                }
                if (!args.Cancel)
                {
                    WControlEx.AdjustAspectRatio = outputSize;
                }
            };
            // A full-scale slider means speed 32. For example, with MaxValue 320 a slider value of
            // 10 gives 1.0.
            trackBarSpeed.ValueChanged += (sender, args) => numberSpeed.Value = (float)trackBarSpeed.Value / trackBarSpeed.MaxValue * 32;
            // The reverse mapping truncates with (int), so a speed between slider steps is rounded
            // down on the slider.
            numberSpeed.ValueChanged += (sender, args) => trackBarSpeed.Value = (int)(numberSpeed.Value / 32 * trackBarSpeed.MaxValue);
            trackBarVolume.ValueChanged += (sender, args) => numberVolume.Value = trackBarVolume.Value;
            numberVolume.ValueChanged += (sender, args) => trackBarVolume.Value = numberVolume.Value;
            #endregion

            #region 冷艳效果
            trackBarContrast.ValueChanged += (sender, args) => numberContrast.Value = trackBarContrast.Value;
            numberContrast.ValueChanged += (sender, args) => trackBarContrast.Value = numberContrast.Value;
            trackBarBrightness.ValueChanged += (sender, args) => numberBrightness.Value = trackBarBrightness.Value;
            numberBrightness.ValueChanged += (sender, args) => trackBarBrightness.Value = numberBrightness.Value;
            trackBarSaturation.ValueChanged += (sender, args) => numberSaturation.Value = trackBarSaturation.Value;
            numberSaturation.ValueChanged += (sender, args) => trackBarSaturation.Value = numberSaturation.Value;
            #endregion

            #region 冷艳水印
            trackBarWatermarkTransparency.ValueChanged += (sender, o) =>
            {
                var c = ConversionTask.EditWatermarkController;
                var watermark = c.CurrentWatermark;
                if (watermark != null)
                {
                    // The slider is in percent and the watermark opacity runs from 0 to 1. For
                    // example, 75 gives 0.75.
                    watermark.Opacity = trackBarWatermarkTransparency.Value / 100f;
                    c.OnPropertyChanged("CurrentWatermark");
                }
            };
            mouseHookerWatermarkOnMouseMove = (sender, args) =>
            {
                // The low-level hook reports every mouse event, including those during and after
                // teardown. Each control is therefore checked for a handle and for disposal before
                // it is touched.
                if (IsHandleCreated && !Disposing && !IsDisposed)
                {
                    var p = panelListWatermark;
                    if (p != null && p.IsHandleCreated && p.Visible && !p.Disposing && !p.IsDisposed)
                    {
                        var pointToParent = p.PointToClient(args.Location);
                        var item = p.Controls.OfType<WUCItemWatermark>().FirstOrDefault(i => i.Bounds.Contains(pointToParent));
                        if (item != null && item.IsHandleCreated && !item.Disposing && !item.IsDisposed)
                        {
                            var checkA = item.ClientRectangle.Contains(item.PointToClient(args.Location));
                            var checkB = p.ClientRectangle.Contains(pointToParent);
                            // Hover counts only if the point is inside both the item and the
                            // panel's visible client area, so a scrolled item that is partly
                            // clipped does not react outside the panel.
                            if (item.MouseEntered && !(checkA && checkB))
                            {
                                item.InvokeMouseLeave(EventArgs.Empty);
                            }
                            else if (!item.MouseEntered && checkA && checkB)
                            {
                                item.InvokeMouseEnter(EventArgs.Empty);
                                // Only one item stays hovered: entering one item sends a leave to
                                // every other.
                                p.Controls.OfType<WUCItemWatermark>().Where(i => i != item && i.MouseEntered).ForEach(i => i.InvokeMouseLeave(EventArgs.Empty));
                            }
                        }
                        else p.Controls.OfType<WUCItemWatermark>().Where(i => i.MouseEntered).ForEach(i => i.InvokeMouseLeave(EventArgs.Empty));
                    }
                }
            };
            mouseHookerWatermarkOnMouseDown = (sender, args) =>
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
                                    // The screen point from the hook is translated into item
                                    // client coordinates before it is forwarded, as the item's own
                                    // mouse events would carry.
                                    item.InvokeMouseDown(new MouseEventArgs(args.Button, args.Clicks, pointOnClient.X, pointOnClient.Y, args.Delta));
                                }
                            }
                        }
                    }
                }
            };
            mouseHookerWatermarkOnMouseUp = (sender, args) =>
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
            };
            #endregion

            #region 冷艳字幕
            trackBarSubtitleTransparency.ValueChanged += (sender, o) =>
            {
                var c = ConversionTask.EditSubtitleController;
                // The slider shows opacity while the controller holds transparency. For example, a
                // slider value of 30 gives a transparency of 0.7.
                c.SubtitleTransparency = 1f - trackBarSubtitleTransparency.Value / 100f;
            };
            trackBarSubtitlePosition.ValueChanged += (sender, o) =>
            {
                var c = ConversionTask.EditSubtitleController;
                // The slider value is inverted. For example, 100 gives position 0 and 0 gives 1. A
                // null position means the top, as in the handler for the top radio button.
                c.SubtitlePosition = 1f - trackBarSubtitlePosition.Value / 100f;
            };
            rbSubtitlePositionBottom.CheckedChanged += (sender, o) =>
            {
                if (rbSubtitlePositionBottom.Checked)
                {
                    var c = ConversionTask.EditSubtitleController;
                    c.SubtitlePosition = 1f - trackBarSubtitlePosition.Value / 100f;
                }
            };
            rbSubtitlePositionTop.CheckedChanged += (sender, o) =>
            {
                if (rbSubtitlePositionTop.Checked)
                {
                    var c = ConversionTask.EditSubtitleController;
                    c.SubtitlePosition = null;
                }
            };
            #endregion

            #region 属性变化
            // Controller events can arrive off the UI thread, so every update is marshalled first.
            // The begin and end values map back to the same combo indexes that the trim preference
            // handler uses.
            editTrimControllerOnPropertyChanged = (sender, args) => this.InvokeIfRequired((Action)(() =>
                {
                    var c = ConversionTask.EditTrimController;
                    var begin = c.ActualBegin;
                    var end = c.ActualEnd;
                    if (begin == null && end == null)
                    {
                        comboTrimPreference.SelectedIndex = 0;
                        timeTrimBegin.Text = null;
                        timeTrimEnd.Text = null;
                    }
                    else if (begin == null)
                    {
                        comboTrimPreference.SelectedIndex = 2;
                        timeTrimBegin.Text = null;
                        timeTrimEnd.Value = end;
                    }
                    else if (end == null)
                    {
                        comboTrimPreference.SelectedIndex = 1;
                        timeTrimBegin.Value = begin;
                        timeTrimEnd.Text = null;
                    }
                    else
                    {
                        comboTrimPreference.SelectedIndex = 3;
                        timeTrimBegin.Value = begin;
                        timeTrimEnd.Value = end;
                    }
                }));
            editAdjustControllerOnPropertyChanged = (sender, args) => this.InvokeIfRequired((Action)(() =>
                {
                    var c = ConversionTask.EditAdjustController;
                    var cropRect = c.CropRect;
                    numberAdjustTargetX.Value = cropRect.X;
                    numberAdjustTargetY.Value = cropRect.Y;
                    numberAdjustTargetW.Value = cropRect.Width;
                    numberAdjustTargetH.Value = cropRect.Height;
                    var aspect = c.OutputAspect;
                    if (aspect.HasValue)
                    {
                        // An aspect value N is shown as "N:1" and applied as an N*100 by 100 size.
                        // For example, 2 gives 200x100.
                        comboAdjustAspectRatio.Text = aspect.Value + ":1";
                        WControlEx.AdjustAspectRatio = new Size(aspect.Value * 100, 100);
                    }
                    else
                    {
                        comboAdjustAspectRatio.Text = null;
                        WControlEx.AdjustAspectRatio = new Size(0, 0);
                    }
                    if (c.AudioDelay == null) timeAudioDelay.Text = null;
                    else timeAudioDelay.Value = new TimeSpan(1000 * 10 * c.AudioDelay.Value);
                    trackBarSpeed.Value = c.OutputSpeedRatio;
                    trackBarVolume.Value = c.OutputVolume;
                }));
            editEffectControllerOnPropertyChanged = (sender, args) => this.InvokeIfRequired((Action)(() =>
                {
                    var c = ConversionTask.EditEffectController;
                    var contrast = c.OutputContrast;
                    var brightness = c.OutputBrightness;
                    var saturation = c.OutputSaturation;
                    trackBarContrast.Value = contrast;
                    trackBarBrightness.Value = brightness;
                    trackBarSaturation.Value = saturation;
                    // A value of zero shows the plain label instead of the adjustment panel for
                    // that effect.
                    lblEffectBrightness.Visible = brightness == 0;
                    panelEditEffectBrightness.Visible = brightness != 0;
                    lblEffectContrast.Visible = contrast == 0;
                    panelEditEffectContrast.Visible = contrast != 0;
                    lblEffectSaturation.Visible = saturation == 0;
                    panelEditEffectSaturation.Visible = saturation != 0;
                }));
            editWatermarkControllerOnPropertyChanged = (sender, args) => this.InvokeIfRequired((Action)(() =>
                {
                    var c = ConversionTask.EditWatermarkController;
                    var watermark = c.CurrentWatermark;
                    if (watermark != null)
                    {
                        var location = watermark.Location;
                        var pictureBox = watermark.PictureBox;
                        numberWatermarkTargetX.Value = location.X;
                        numberWatermarkTargetY.Value = location.Y;
                        numberWatermarkTargetW.Value = pictureBox == null ? 0 : pictureBox.Width;
                        numberWatermarkTargetH.Value = pictureBox == null ? 0 : pictureBox.Height;
                        // The reverse of the transparency slider's mapping, truncated. For
                        // example, 0.756 gives 75.
                        trackBarWatermarkTransparency.Value = (int)(watermark.Opacity * 100);
                    }
                    foreach (var item in panelListWatermark.Controls.OfType<WUCItemWatermark>())
                    {
                        item.RectangleModifyChanged(watermark, args.PropertyName);
                    }
                }));

            editSubtitleControllerOnPropertyChanged = (sender, args) => this.InvokeIfRequired((Action)(() =>
                {
                    var c = ConversionTask.EditSubtitleController;
                    // The inverse of the subtitle transparency slider's mapping. For example, a
                    // transparency of 0.7 puts the slider at 30.
                    trackBarSubtitleTransparency.Value = (int)((1 - c.SubtitleTransparency) * 100);
                    var position = c.SubtitlePosition;
                    if (position.HasValue)
                    {
                        rbSubtitlePositionBottom.Checked = true;
                        lblSubtitlePositionCaption.Visible = true;
                        lblSubtitlePosition0.Visible = true;
                        lblSubtitlePosition100.Visible = true;
                        trackBarSubtitlePosition.Value = (int)((1 - position.Value) * 100);
                        trackBarSubtitlePosition.Visible = true;
                    }
                    else
                    {
                        rbSubtitlePositionTop.Checked = true;
                        lblSubtitlePositionCaption.Visible = false;
                        lblSubtitlePosition0.Visible = false;
                        lblSubtitlePosition100.Visible = false;
                        trackBarSubtitlePosition.Visible = false;
                    }
                }));
            #endregion

            #endregion

            panelEditButtons.RowCount = 1;
            panelEditButtons.ColumnCount = 6;
            // All edit section buttons start unchecked.
            btEditAdjust.Checked = false;
            btEditEffect.Checked = false;
            btEditWatermark.Checked = false;
            btEditSubtitle.Checked = false;
            #endregion
        }

        private void ResetEvents2()
        {
            #region 播放器
            base.btMute.CheckedBinding = btMute;
            #endregion

            #region 编辑
            // Invoke is synchronous, so the thread raising the event waits until the UI has
            // handled it. The disposal check covers events that arrive while the form is closing.
            ConversionTask.EditWatermarkController.PropertyChanged += (sender, args) => Invoke((Action)(() =>
            {
                if (Disposing || IsDisposed) return;

                var watermarkController = ConversionTask.EditWatermarkController;

                var current = watermarkController.CurrentWatermark;
                foreach (var item in panelListWatermark.Controls.OfType<WUCItemWatermark>())
                {
                    item.RectangleModifyChanged(current, args.PropertyName);
                }
                if (args.PropertyName == "Watermarks")
                {
                    // When the watermark list itself changes, the rectangle editor is cleared so
                    // it does not keep a removed watermark.
                    FormWatermarkRectangleModify.Instance.CurrentWatermark = null;
                }
            }));
            ConversionTask.EditSubtitleController.PropertyChanged += (sender, args) => Invoke((Action)(() =>
            {
                if (Disposing || IsDisposed) return;

                var c = ConversionTask.EditSubtitleController;
                var subtitle = c.CurrentSubtitle;
                panelSearchSubtitle.Visible = subtitle == null;
                btSubtitleSearch.Checked = subtitle != null;
                panelEditorSubtitle.Visible = subtitle != null;
            }));
            ConversionTask.OutputChanged += (sender, o) =>
            {
                var mask = btAdjustCrop.Tag as WFormCaptureMask;
                if (mask == null) return;

                var state = ConversionTask.State;
                // The crop mask stays hidden while the task converts or is suspended
                // mid-conversion.
                if (state == TaskState.Converting || state == TaskState.ConvertSuspend) mask.Hide();
                else mask.Show();
            };
            #endregion

            #region 编辑控件+

            #region 水印控件的事件
            WControlEx.ModifyWatermarkRectangle += o =>
            {
                var watermarkController = ConversionTask.EditWatermarkController;
                // The current watermark changes only when no initialize or convert event is
                // pending and the selection actually differs.
                if (ConversionParameter.Instance.InitializeEvent == null
                    && ConversionParameter.Instance.ConvertEvent == null
                    && watermarkController.CurrentWatermark != o)
                {
                    watermarkController.CurrentWatermark = o;
                    watermarkController.OnPropertyChanged("CurrentWatermark");
                }

                // The cast assumes the picture box sits directly inside a watermark item. Any
                // other parent throws InvalidCastException.
                WUCItemWatermark item = (WUCItemWatermark)o.PictureBox.Parent;
                // On first opening, the container is 600x500 and centred over the player mask. For
                // example, an 800 px wide mask at x = 100 gives x = 200.
                if (!FormContainer.Instance.Visible)
                {
                    FormContainer.Instance.Width = 600;
                    FormContainer.Instance.Height = 500;
                    FormContainer.Instance.CenterToParent();
                    FormContainer.Instance.Add(FormWatermarkRectangleModify.Instance);
                    ScreenFlash(FormContainer.Instance,
                        WControlEx.PlayerMask.Location.X + (WControlEx.PlayerMask.Size.Width - FormContainer.Instance.Width) / 2,
                        WControlEx.PlayerMask.Location.Y + (WControlEx.PlayerMask.Size.Height - FormContainer.Instance.Height) / 2);
                }

                FormWatermarkRectangleModify.Instance.CurrentWatermark = o;
                FormContainer.Instance.Show(item);
                if (o.Style == Watermark.WatermarkStyle.Image) FormWatermarkRectangleModify.Instance.LockAspect = null;
            };
            #endregion

            #endregion

            #region 属性监听
            ConversionTask.EditTrimController.PropertyChanged += editTrimControllerOnPropertyChanged;
            ConversionTask.EditAdjustController.PropertyChanged += editAdjustControllerOnPropertyChanged;
            ConversionTask.EditEffectController.PropertyChanged += editEffectControllerOnPropertyChanged;
            ConversionTask.EditWatermarkController.PropertyChanged += editWatermarkControllerOnPropertyChanged;
            ConversionTask.EditSubtitleController.PropertyChanged += editSubtitleControllerOnPropertyChanged;
            // The wait runs on a pool thread so the UI does not block. IsSet is checked again
            // because the event may be reset between the wait and the continuation.
            ConversionTask.Trims.CollectionChanged += (sender, args) => Task.Factory.StartNew(() => TrackBarMaxValueSetEvent.Wait()).ContinueWith(task =>
            {
                if (TrackBarMaxValueSetEvent.IsSet) ConversionTask.EditTrimController.RaiseAllPropertyChanged();
            });
            #endregion

            #region 低级鼠标钩子截取未注册的消息
            MouseTracerMove += mouseHookerWatermarkOnMouseMove;
            MouseTracerDown += mouseHookerWatermarkOnMouseDown;
            MouseTracerUp += mouseHookerWatermarkOnMouseUp;
            #endregion

        }

        private void WatermarkItemOnSelected(object sender, EventArgs e)
        {
            ConversionTask.EditWatermarkController.CurrentWatermark = ((WUCItemWatermark)sender).Watermark;
        }

        private void WatermarkItemOnModified(object sender, EventArgs e)
        {
            ConversionTask.EditWatermarkController.OnPropertyChanged("CurrentWatermark");
        }
    }
}
