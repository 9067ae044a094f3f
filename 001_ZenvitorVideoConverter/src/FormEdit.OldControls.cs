/*
 * Wires the edit form's controls to the conversion task's edit controllers in both directions.
 * InitializeControls2 starts the player refresh timer and pairs each slider with its number box.
 * It maps combo choices to trim times and output sizes, and pushes watermark and subtitle slider
 * values into their controllers. It also builds the five PropertyChanged handlers that copy
 * controller state back into the controls on the UI thread. ResetEvents2 subscribes those handlers
 * and others to ConversionTask and WControlEx, so InitializeControls2 must run first, because the
 * handler fields it assigns are only subscribed afterwards.
 */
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
        #region 动态添加控件至指定位置

        /// <summary>
        /// Handlers kept in fields so InitializeControls2 can build them once and ResetEvents2 can
        /// subscribe the same instances to the controllers.
        /// </summary>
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

            // 1000 / 30 gives an interval of about 33.3 ms, so the timer ticks roughly 30 times
            // per second; setting Enabled starts it at once.
            _timerRefresh = new Timer(1000d / 30d);
            _timerRefresh.Enabled = true;

            ToolTip.SetToolTip(base.btMute, Lang.Get("mute"));
            btPreVideo.Tag = 0;
            btNextVideo.Tag = 0;
            #endregion

            #region 编辑区

            #region 冷艳裁剪

            panelAdjustTargetRectangle.RowCount = 3;
            panelAdjustTargetRectangle.ColumnCount = 3;
            panelAdjustTargetRectangle.RowCount = 3;
            panelAdjustTargetRectangle.ColumnCount = 3;
            #endregion

            #region 冷艳清晰设置

            // Fills the trim fields from the combo index, using the same scheme the trim handler
            // below reads back: 0 means no begin or end, 1 means begin only, 2 means end only and
            // 3 means both. Index 0 clears the fields through Text, while 1 to 3 go through Value.
            // Any other index, such as -1, cancels the change.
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
            // Index 0 yields 0x0, the same size the adjust handler uses when no aspect is set.
            // Indexes 1 to 4 are fixed sizes: 480x360 and 800x600 are 4:3, and 960x540 and
            // 1200x675 are 16:9. A cancelled change leaves AdjustAspectRatio as it was because of
            // the check below.
            comboAdjustAspectRatio.IndexChanging += (sender, args) =>
            {
                Size outputSize;
                switch (comboAdjustAspectRatio.SelectedIndex)
                {
                    case 0:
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
            // Scales the slider onto 0 to 32. The float cast avoids integer division, which would
            // give 0 for any value below MaxValue. With MaxValue 320, a Value of 80 gives 80 / 320
            // * 32 = 8. The reverse gives 8 / 32 * 320 = 80, and its int cast truncates fractional
            // results toward zero.
            trackBarSpeed.ValueChanged += (sender, args) => numberSpeed.Value = (float)trackBarSpeed.Value / trackBarSpeed.MaxValue * 32;
            numberSpeed.ValueChanged += (sender, args) => trackBarSpeed.Value = (int)(numberSpeed.Value / 32 * trackBarSpeed.MaxValue);
            // Volume and the three effect pairs below copy values one to one between slider and
            // number box.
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
            // The slider is a percentage, so 40 becomes an opacity of 0.4. Opacity lives on the
            // watermark object rather than the controller, so CurrentWatermark is raised by hand
            // to refresh listeners. Nothing happens when no watermark is selected.
            trackBarWatermarkTransparency.ValueChanged += (sender, o) =>
            {
                var c = ConversionTask.EditWatermarkController;
                var watermark = c.CurrentWatermark;
                if (watermark != null)
                {
                    watermark.Opacity = trackBarWatermarkTransparency.Value / 100f;
                    c.OnPropertyChanged("CurrentWatermark");
                }
            };
            #endregion

            #region 冷艳字幕
            // The slider is inverted: a value of 30 stores a SubtitleTransparency of 0.7, and the
            // subtitle handler below turns it back with (1 - 0.7) * 100.
            trackBarSubtitleTransparency.ValueChanged += (sender, o) =>
            {
                var c = ConversionTask.EditSubtitleController;
                c.SubtitleTransparency = 1f - trackBarSubtitleTransparency.Value / 100f;
            };
            // Position is also inverted: a slider value of 25 stores 0.75.
            trackBarSubtitlePosition.ValueChanged += (sender, o) =>
            {
                var c = ConversionTask.EditSubtitleController;
                c.SubtitlePosition = 1f - trackBarSubtitlePosition.Value / 100f;
            };
            // CheckedChanged fires on both the radio that gains and the one that loses the check,
            // so each handler acts only when its own button is checked. Bottom reapplies the
            // slider's position.
            rbSubtitlePositionBottom.CheckedChanged += (sender, o) =>
            {
                if (rbSubtitlePositionBottom.Checked)
                {
                    var c = ConversionTask.EditSubtitleController;
                    c.SubtitlePosition = 1f - trackBarSubtitlePosition.Value / 100f;
                }
            };
            // Top is stored as a null position, which the subtitle handler reads as top mode.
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
            // Each handler marshals to the UI thread through InvokeIfRequired and refreshes all of
            // its controls whatever property changed. Here the null pattern of ActualBegin and
            // ActualEnd picks the combo index, using the same 0 to 3 scheme as the IndexChanging
            // handler above.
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
            // Copies the crop rectangle into the four number boxes, then shows the aspect as "N:1"
            // with a matching size of N*100 by 100. For example, 2 gives "2:1" and 200x100, while
            // no aspect clears the text and uses 0x0.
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
                    // Setting the sliders also updates numberSpeed and numberVolume through the
                    // ValueChanged pairs above.
                    trackBarSpeed.Value = c.OutputSpeedRatio;
                    trackBarVolume.Value = c.OutputVolume;
                }));
            // Each effect at 0 shows its label and hides its panel, and any nonzero value does the
            // reverse. The slider assignments reach the number boxes through the pairs above.
            editEffectControllerOnPropertyChanged = (sender, args) => this.InvokeIfRequired((Action)(() =>
                {
                    var c = ConversionTask.EditEffectController;
                    var contrast = c.OutputContrast;
                    var brightness = c.OutputBrightness;
                    var saturation = c.OutputSaturation;
                    trackBarContrast.Value = contrast;
                    trackBarBrightness.Value = brightness;
                    trackBarSaturation.Value = saturation;
                    lblEffectBrightness.Visible = brightness == 0;
                    panelEditEffectBrightness.Visible = brightness != 0;
                    lblEffectContrast.Visible = contrast == 0;
                    panelEditEffectContrast.Visible = contrast != 0;
                    lblEffectSaturation.Visible = saturation == 0;
                    panelEditEffectSaturation.Visible = saturation != 0;
                }));
            // Width and height come from the watermark's PictureBox and fall back to 0 when it is
            // null. Opacity is scaled back to a percentage with truncation, so 0.4 shows as 40.
            // The list items are notified even when no watermark is selected, so they can react to
            // a null selection.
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
                        trackBarWatermarkTransparency.Value = (int)(watermark.Opacity * 100);
                    }
                    foreach (var item in panelListWatermark.Controls.OfType<WUCItemWatermark>())
                    {
                        item.RectangleModifyChanged(watermark, args.PropertyName);
                    }
                }));

            // A position value means bottom mode: the slider and its labels are shown and the
            // slider is set to (1 - position) * 100. A null position selects top mode and hides
            // them.
            editSubtitleControllerOnPropertyChanged = (sender, args) => this.InvokeIfRequired((Action)(() =>
                {
                    var c = ConversionTask.EditSubtitleController;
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

            // Lays the edit buttons out in one row of six and starts the adjust, effect, watermark
            // and subtitle toggles unchecked.
            panelEditButtons.RowCount = 1;
            panelEditButtons.ColumnCount = 6;
            btEditAdjust.Checked = false;
            btEditEffect.Checked = false;
            btEditWatermark.Checked = false;
            btEditSubtitle.Checked = false;
            #endregion
        }

        /// <summary>
        /// Subscribes this form to the task and WControlEx events, including the controller
        /// handlers built in InitializeControls2.
        /// </summary>
        private void ResetEvents2()
        {
            #region 播放器
            // Links the base class's mute button to this form's btMute through CheckedBinding.
            base.btMute.CheckedBinding = btMute;
            #endregion

            #region 编辑
            // Notifies every watermark item of the change. When the whole Watermarks property
            // changes, it also clears the rectangle editor's watermark so the editor does not keep
            // a selection from the previous list.
            PropertyChangedEventHandler watermarkChanged = (sender, args) => Invoke((Action)(() =>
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
                    FormWatermarkRectangleModify.Instance.CurrentWatermark = null;
                }
            }));
            ConversionTask.EditWatermarkController.PropertyChanged += watermarkChanged;
            // With no current subtitle the search panel is shown; with one, the editor panel is
            // shown and the search toggle is checked.
            PropertyChangedEventHandler subtitleChanged = (sender, args) => Invoke((Action)(() =>
            {
                if (Disposing || IsDisposed) return;

                var c = ConversionTask.EditSubtitleController;
                var subtitle = c.CurrentSubtitle;
                panelSearchSubtitle.Visible = subtitle == null;
                btSubtitleSearch.Checked = subtitle != null;
                panelEditorSubtitle.Visible = subtitle != null;
            }));
            ConversionTask.EditSubtitleController.PropertyChanged += subtitleChanged;
            // The capture mask is kept in btAdjustCrop.Tag. It is hidden while the task is
            // converting or its conversion is suspended, and shown in any other state. Nothing
            // happens when the Tag holds no mask.
            EventHandler outputChanged = (sender, o) =>
            {
                var mask = btAdjustCrop.Tag as WFormCaptureMask;
                if (mask == null) return;

                var state = ConversionTask.State;
                if (state == TaskState.Converting || state == TaskState.ConvertSuspend) mask.Hide();
                else mask.Show();
            };
            ConversionTask.OutputChanged += outputChanged;
            #endregion

            #region 编辑控件+

            #region 水印控件的事件
            // Changes the selection only when no InitializeEvent or ConvertEvent is pending and
            // the watermark differs. The watermark's PictureBox must sit inside a
            // WUCItemWatermark, or the cast throws.
            Action<Watermark> modifyWatermarkRectangle = o =>
            {
                var watermarkController = ConversionTask.EditWatermarkController;
                if (ConversionParameter.Instance.InitializeEvent == null
                    && ConversionParameter.Instance.ConvertEvent == null
                    && watermarkController.CurrentWatermark != o)
                {
                    watermarkController.CurrentWatermark = o;
                    watermarkController.OnPropertyChanged("CurrentWatermark");
                }

                WUCItemWatermark item = (WUCItemWatermark)o.PictureBox.Parent;
                // On first show the 600x500 container is centred over the player mask. For
                // example, a mask at (100, 50) sized 800x600 gives x = 100 + (800 - 600) / 2 = 200
                // and y = 50 + (600 - 500) / 2 = 100.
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
                // For image watermarks, LockAspect is set to null after the editor has received
                // the watermark.
                if (o.Style == Watermark.WatermarkStyle.Image) FormWatermarkRectangleModify.Instance.LockAspect = null;
            };
            WControlEx.ModifyWatermarkRectangle += modifyWatermarkRectangle;
            #endregion

            #endregion

            // The task and WControlEx outlive this form, so the handlers above leave them when it
            // closes.
            FormClosed += (sender, args) =>
            {
                ConversionTask.EditWatermarkController.PropertyChanged -= watermarkChanged;
                ConversionTask.EditSubtitleController.PropertyChanged -= subtitleChanged;
                ConversionTask.OutputChanged -= outputChanged;
                WControlEx.ModifyWatermarkRectangle -= modifyWatermarkRectangle;
            };

            #region 属性监听
            // These handlers were built in InitializeControls2 and refresh the controls whenever a
            // controller raises PropertyChanged.
            ConversionTask.EditTrimController.PropertyChanged += editTrimControllerOnPropertyChanged;
            ConversionTask.EditAdjustController.PropertyChanged += editAdjustControllerOnPropertyChanged;
            ConversionTask.EditEffectController.PropertyChanged += editEffectControllerOnPropertyChanged;
            ConversionTask.EditWatermarkController.PropertyChanged += editWatermarkControllerOnPropertyChanged;
            ConversionTask.EditSubtitleController.PropertyChanged += editSubtitleControllerOnPropertyChanged;
            // A thread-pool task waits until the trackbar maximum has been set, then re-raises
            // every trim property so the trim fields refresh with valid bounds. The raise happens
            // off the UI thread, which is why the trim handler marshals through InvokeIfRequired.
            ConversionTask.Trims.CollectionChanged += (sender, args) => Task.Factory.StartNew(() => TrackBarMaxValueSetEvent.Wait()).ContinueWith(task =>
            {
                if (TrackBarMaxValueSetEvent.IsSet) ConversionTask.EditTrimController.RaiseAllPropertyChanged();
            });
            #endregion

            #region 低级鼠标钩子截取未注册的消息
            // Routes the mouse tracer's move, down and up events to the watermark mouse handlers.
            MouseTracerMove += mouseHookerWatermarkOnMouseMove;
            MouseTracerDown += mouseHookerWatermarkOnMouseDown;
            MouseTracerUp += mouseHookerWatermarkOnMouseUp;
            #endregion

        }

        /// <summary>
        /// The sender must be a WUCItemWatermark. Selecting an item makes its watermark the
        /// controller's current one.
        /// </summary>
        private void WatermarkItemOnSelected(object sender, EventArgs e)
        {
            ConversionTask.EditWatermarkController.CurrentWatermark = ((WUCItemWatermark)sender).Watermark;
        }

        /// <summary>
        /// Items edit their watermark in place, so CurrentWatermark is raised by hand to make the
        /// handlers refresh the controls.
        /// </summary>
        private void WatermarkItemOnModified(object sender, EventArgs e)
        {
            ConversionTask.EditWatermarkController.OnPropertyChanged("CurrentWatermark");
        }
    }
}
