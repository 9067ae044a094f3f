/*
 * Event handlers that tie a FormEdit window to the edit controllers of its ConversionTask. On load
 * the form begins a transaction on the task, attaches to the global mouse hook and to the
 * PropertyChanged events of the trim, adjust, effect, watermark and subtitle controllers, and then
 * raises every property so all controls start from the controller state. Each handler copies the
 * changed value into the matching controls and usually ends by calling the controller's Refresh
 * with PlayID. Overlay state is kept in control tags: the player's Tag may hold the watermark mask
 * form, btAdjustCrop.Tag holds the crop capture form while cropping, and btSubtitleSearch.Tag may
 * hold a process. Closing detaches the same handlers.
 */
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Controls.WControl.Model;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Model.Controller;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoEditor.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter
{
    internal partial class FormEdit : WFormPlayerBase
    {
        /// <summary>
        /// Adds nothing beyond the base initialization; the override only forwards to it.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.InitializeComponent();
        }

        private void OnFormEditLoad(object sender, EventArgs args)
        {
            // These handlers are attached to a static, application-wide hook object, so they must
            // be removed in OnFormEditClosed or the hook keeps this form referenced.
            Global.KeyboardMouseHookApp.MouseMove += mouseHookerWatermarkOnMouseMove;
            Global.KeyboardMouseHookApp.MouseDown += mouseHookerWatermarkOnMouseDown;
            Global.KeyboardMouseHookApp.MouseUp += mouseHookerWatermarkOnMouseUp;

            // The transaction begins before any controller handler is attached, so every change
            // pushed while the form is open happens after it starts.
            this.ConversionTask.TransactionBegin();
            this.ConversionTask.EditTrimController.PropertyChanged += this.editTrimControllerOnPropertyChanged;
            this.ConversionTask.EditAdjustController.PropertyChanged += this.editAdjustControllerOnPropertyChanged;
            this.ConversionTask.EditEffectController.PropertyChanged += this.editEffectControllerOnPropertyChanged;
            this.ConversionTask.EditWatermarkController.PropertyChanged += this.editWatermarkControllerOnPropertyChanged;
            this.ConversionTask.EditSubtitleController.PropertyChanged += this.editSubtitleControllerOnPropertyChanged;
            // Advanced subtitle setup runs after the subscriptions and before the raises below, so
            // anything it sets up can be picked up by the subtitle raise.
            this._initializeSubtitleAdvanced();
            // Raising every property pushes the current controller values through the handlers
            // just attached, which fills the controls. This only works because the subscriptions
            // come first; moved earlier, the raises would reach no handler and the controls would
            // keep their designer defaults.
            this.ConversionTask.EditTrimController.RaiseAllPropertyChanged();
            this.ConversionTask.EditAdjustController.RaiseAllPropertyChanged();
            this.ConversionTask.EditEffectController.RaiseAllPropertyChanged();
            this.ConversionTask.EditWatermarkController.RaiseAllPropertyChanged();
            this.ConversionTask.EditSubtitleController.RaiseAllPropertyChanged();
        }

        private void OnFormEditClosed(object sender, FormClosedEventArgs args)
        {
            // Detaches exactly the handlers attached in OnFormEditLoad, so the controllers do not
            // keep calling into this closed form and its disposed controls.
            this.ConversionTask.EditTrimController.PropertyChanged -= this.editTrimControllerOnPropertyChanged;
            this.ConversionTask.EditAdjustController.PropertyChanged -= this.editAdjustControllerOnPropertyChanged;
            this.ConversionTask.EditEffectController.PropertyChanged -= this.editEffectControllerOnPropertyChanged;
            this.ConversionTask.EditWatermarkController.PropertyChanged -= this.editWatermarkControllerOnPropertyChanged;
            this.ConversionTask.EditSubtitleController.PropertyChanged -= this.editSubtitleControllerOnPropertyChanged;

            Global.KeyboardMouseHookApp.MouseMove -= mouseHookerWatermarkOnMouseMove;
            Global.KeyboardMouseHookApp.MouseDown -= mouseHookerWatermarkOnMouseDown;
            Global.KeyboardMouseHookApp.MouseUp -= mouseHookerWatermarkOnMouseUp;
        }

        private void OnFormEditTextChanged(object sender, EventArgs args)
        {
            // Forces an immediate repaint of panelUp whenever the form's Text changes, for example
            // when the not-found suffix is appended in OnFormEditShown.
            this.panelUp.Refresh();
        }

        /// <summary>
        /// Keyboard nudging of the selected watermark. It acts only while mask editing is on and a
        /// watermark is selected. KeyData includes modifiers, so Ctrl+Up or Alt+Left match no case
        /// and are ignored.
        /// </summary>
        private void OnFormEditDialogKeyPress(object sender, KeyEventArgs args)
        {
            EditWatermarkController editWatermarkController = this.ConversionTask.EditWatermarkController;
            if (editWatermarkController.IsEnabledMaskEditing && editWatermarkController.CurrentWatermark != null)
            {
                Watermark watermark = editWatermarkController.CurrentWatermark;
                switch (args.KeyData)
                {
                    // These navigation keys are matched so that they deliberately do nothing while
                    // a watermark is being edited.
                    case Keys.PageUp:
                    case Keys.PageDown:
                    case Keys.End:
                    case Keys.Home:
                        break;
                    case Keys.Space:
                        // Toggling Enabled changes the watermark object itself rather than a
                        // controller property, so CurrentWatermark is raised by hand to resync the
                        // controls and the preview.
                        watermark.Enabled = !watermark.Enabled;
                        editWatermarkController.OnPropertyChanged("CurrentWatermark");
                        break;
                    case Keys.Up:
                        // Up decreases Y because Y grows downward from the top edge. Shift selects
                        // the large step, and changes go through the number boxes so their min and
                        // max limits still apply.
                        this.numberWatermarkTargetY.DecreaseSmall();
                        break;
                    case Keys.Up | Keys.Shift:
                        this.numberWatermarkTargetY.DecreaseLarge();
                        break;
                    case Keys.Down:
                        this.numberWatermarkTargetY.IncreaseSmall();
                        break;
                    case Keys.Down | Keys.Shift:
                        this.numberWatermarkTargetY.IncreaseLarge();
                        break;
                    case Keys.Left:
                        this.numberWatermarkTargetX.DecreaseSmall();
                        break;
                    case Keys.Left | Keys.Shift:
                        this.numberWatermarkTargetX.DecreaseLarge();
                        break;
                    case Keys.Right:
                        this.numberWatermarkTargetX.IncreaseSmall();
                        break;
                    case Keys.Right | Keys.Shift:
                        this.numberWatermarkTargetX.IncreaseLarge();
                        break;
                    case Keys.Delete:
                        editWatermarkController.RemoveCurrentWatermark();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs when the form is first shown. It starts playback, schedules a second trim sync, and
        /// turns off editing features that the current profile or source does not support.
        /// </summary>
        private void OnFormEditShown(object sender, EventArgs args)
        {
            // With no task or no file on disk, both edit panels are disabled and the title is
            // marked. The method returns before playback starts.
            if (this.ConversionTask == null || !File.Exists(this.ConversionTask.FilePath))
            {
                this.panelEditButtons.Enabled = false;
                this.panelEdit.Enabled = false;
                this.Text += " - " + "!Not Exists!";
                return;
            }
            this.Play = true;
            // A pool thread waits on TrackBarMaxValueSetEvent, and the continuation runs on the UI
            // context because it touches controls. The trim raise in OnFormEditLoad can run before
            // the track bar maximum is known, so this raise reapplies the trim values afterwards.
            // ContinueWith also runs if the wait faults, which is why IsSet is checked first.
            Task.Factory.StartNew(() => this.TrackBarMaxValueSetEvent.Wait()).ContinueWith(delegate (Task task)
            {
                if (this.TrackBarMaxValueSetEvent.IsSet)
                {
                    this.ConversionTask.EditTrimController.RaiseAllPropertyChanged();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // With the GIF profile, the adjust, effect, watermark and subtitle buttons are
            // disabled, which leaves trim as the only edit that stays available.
            if (string.Equals("GIF", ConversionParameter.Instance.CurProfile.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.btEditAdjust.Enabled = false;
                this.btEditEffect.Enabled = false;
                this.btEditWatermark.Enabled = false;
                this.btEditSubtitle.Enabled = false;
            }
            else if (this.ConversionTask?.ConvertTask?.Source?.VideoID != null && this.ConversionTask.ConvertTask.Source.VideoID < 0)
            {
                // This branch is taken when the source VideoID is present and negative. The ?.
                // chain sends a null task, null source or null ID to the else branch. Adjust,
                // watermark and subtitle are disabled, and only the brightness, contrast and
                // saturation rows are hidden, so speed and volume stay editable under effects.
                this.btEditAdjust.Enabled = false;
                this.btEditWatermark.Enabled = false;
                this.btEditSubtitle.Enabled = false;
                this.lblEffectBrightness.Visible = this.panelEditEffectBrightness.Visible = false;
                this.lblEffectContrast.Visible = this.panelEditEffectContrast.Visible = false;
                this.lblEffectSaturation.Visible = this.panelEditEffectSaturation.Visible = false;
            }
            else
            {
                // Both overlay editing modes start switched off, so neither the crop capture form
                // nor watermark mask editing is active when the form first appears.
                this.ConversionTask.EditAdjustController.IsEditingCrop = false;
                this.ConversionTask.EditWatermarkController.IsEnabledMaskEditing = false;
            }
        }

        private void OnFormEditClosedRelease(object sender, FormClosedEventArgs args)
        {
            // CloseMainWindow asks the process to close its main window; it does not force the
            // process to end.
            if (this.btSubtitleSearch.Tag is Process p)
            {
                p.CloseMainWindow();
            }
            // AutoDispose is nullable, and only an explicit true clears the static instance. A
            // null or false value keeps the closed form referenced there.
            if (this.AutoDispose.HasValue && this.AutoDispose.Value)
            {
                FormEdit.instance = null;
            }
            // Done is raised last, after the process and the static instance have been handled.
            Done?.Invoke(this, EventArgs.Empty);
        }

        #region Trim

        /// <summary>
        /// Copies trim controller changes into the track bar and the begin and end time boxes. The
        /// second switch then refreshes the preview for every property except the pure position
        /// ones.
        /// </summary>
        private void editTrimControllerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var controller = (EditTrimController) sender;
            switch (args.PropertyName)
            {
                case "IsShowClipRanges":
                    this._trackBarPlay.EnableClipRanges = controller.IsShowClipRanges;
                    break;
                case "IsKeepTrim":
                    this._trackBarPlay.IsKeepSections = controller.IsKeepTrim;
                    this.comboTrimPreference.SelectedIndex = controller.IsKeepTrim ? 0 : 1;
                    break;
                case "ClipRanges":
                    this._trackBarPlay.ClipRanges.Clear();
                    // The track bar receives a sorted copy of the ranges, which relies on clip
                    // ranges being comparable with each other.
                    this._trackBarPlay.ClipRanges.AddRange(controller.ClipRanges.OrderBy(clip => clip).ToArray());
                    this._trackBarPlay.Refresh();
                    break;
                case "MinPlayPosition":
                case "MaxPlayPosition":
                case "CurrentClipRange":
                    {
                        var clipRanges = controller.ClipRanges;
                        var currentClipRane = controller.CurrentClipRange;
                        // The track bar selection is written only when it differs from the
                        // controller's current range.
                        if (this._trackBarPlay.SelectedClipRange != currentClipRane) this._trackBarPlay.SelectedClipRange = currentClipRane;
                        // The begin and end boxes can only be edited while a clip range is
                        // selected.
                        this.timeTrimBegin.Enabled = this.timeTrimEnd.Enabled = currentClipRane != null;
                        if (currentClipRane != null)
                        {
                            // The left edge may move back to the right edge of the previous range.
                            // Example: ranges 1000–5000, 8000–12000 and 15000–20000 with
                            // 8000–12000 selected; the rights below 12000 are 5000, so MinLeft is
                            // 5000. For the first range no right qualifies, LastOrDefault returns
                            // 0, and MinPlayPosition is used instead.
                            var minLeft = clipRanges.OrderBy(range => range).Select(range => range.Right)
                                .LastOrDefault(right => right < currentClipRane.Right);
                            if (minLeft == 0)
                            {
                                minLeft = controller.MinPlayPosition;
                            }
                            currentClipRane.MinLeft = minLeft;
                            // A range is kept at least 1000 long. In the example above the left
                            // can go up to 11000 and the right can go down to 9000; checked makes
                            // an overflow throw instead of wrapping.
                            currentClipRane.MaxLeft = checked(currentClipRane.Right - 1000L);
                            currentClipRane.MinRight = checked(currentClipRane.Left + 1000L);
                            // The right edge may move forward to the left edge of the next range.
                            // In the example, 15000 is the first left above 8000, so the right is
                            // limited to 9000–15000. With no later range, FirstOrDefault gives 0
                            // and MaxPlayPosition is used.
                            var maxRight = clipRanges.OrderBy(range => range).Select(range => range.Left)
                                .FirstOrDefault(left => left > currentClipRane.Left);
                            if (maxRight == 0)
                            {
                                maxRight = controller.MaxPlayPosition;
                            }
                            currentClipRane.MaxRight = maxRight;
                            // If the neighbours leave less room than the 1000 minimum, the limits
                            // are not applied and the boxes keep their previous bounds and values.
                            // Each box gets its minimum and maximum before its value, so the value
                            // lands inside the new range.
                            if (currentClipRane.MaxLeft >= currentClipRane.MinLeft && currentClipRane.MaxRight >= currentClipRane.MinRight)
                            {
                                this.timeTrimBegin.MinValue = currentClipRane.MinLeft;
                                this.timeTrimBegin.MaxValue = currentClipRane.MaxLeft;
                                this.timeTrimBegin.Value = currentClipRane.Left;
                                this.timeTrimEnd.MinValue = currentClipRane.MinRight;
                                this.timeTrimEnd.MaxValue = currentClipRane.MaxRight;
                                this.timeTrimEnd.Value = currentClipRane.Right;
                            }
                        }
                        else
                        {
                            // With no selection, both time boxes are reset to 0.
                            this.timeTrimBegin.Value = this.timeTrimEnd.Value = 0;
                        }
                        break;
                    }
            }
            switch (args.PropertyName)
            {
                case "MinPlayPosition":
                case "MaxPlayPosition":
                case "PlayPosition":
                    break;
                default:
                    controller.Refresh(this.PlayID);
                    break;
            }
        }

        #endregion

        #region AdjustCotroller

        /// <summary>
        /// Mirrors adjust controller changes into the crop overlay, the crop number boxes, the
        /// aspect ratio combo box and the audio delay. It refreshes the preview after every
        /// property.
        /// </summary>
        void editAdjustControllerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var controller = (EditAdjustController) sender;
            switch (args.PropertyName)
            {
                case "OutputSize":
                    {
                        var source = this._player.Tag as WFormWatermarksMask;
                        if (source != null)
                        {
                            // The watermark mask form measures against the output size, so it has
                            // to follow resizing.
                            source.SourceOriginalSize = controller.OutputSize;
                        }
                    }
                    break;
                case "IsEditingCrop":
                    {
                        var isEditingCrop = controller.IsEditingCrop;
                        if (isEditingCrop)
                        {
                            // Only one overlay is shown at a time: the watermark mask form is
                            // hidden while cropping and shown again when cropping ends.
                            if (this._player.Tag is WFormWatermarksMask form)
                            {
                                form.Hide();
                            }

                            var captureForm = new WFormCaptureMask(this._player);
                            // The button's Tag is the only reference to the capture form that the
                            // end-crop branch and the CropRect case use later.
                            this.btAdjustCrop.Tag = captureForm;
                            captureForm.TargetRectangleChanged += (o1, ea) =>
                            {
                                // Dragging in the capture form writes a rounded rectangle back to
                                // the controller. This raises CropRect, which updates the number
                                // boxes.
                                controller.CropRect = Rectangle.Round(ea.NewValue);
                            };
                            // Crop coordinates are measured against the input size, unlike
                            // watermarks, which use the output size.
                            captureForm.SourceOriginalSize = controller.InputSize;
                            var cropRect = controller.CropRect;
                            if (!cropRect.IsEmpty)
                            {
                                // An empty CropRect leaves the capture form with its own initial
                                // rectangle.
                                captureForm.InitialTargetRectangle = controller.CropRect;
                            }
                            captureForm.Show();
                        }
                        else
                        {
                            var captureForm = this.btAdjustCrop.Tag as WFormCaptureMask;
                            this.btAdjustCrop.Tag = null;
                            if (captureForm != null)
                            {
                                // The last rectangle from the capture form is stored before the
                                // form closes, so the final drag is kept.
                                controller.CropRect = Rectangle.Round(captureForm.TargetRectangle);
                                captureForm.Close();
                            }

                            (this._player.Tag as WFormWatermarksMask)?.Show();
                        }
                        this.btAdjustCrop.Checked = isEditingCrop;
                        this.panelAdjustTargetRectangle.Visible = isEditingCrop;
                    }
                    break;
                case "CropRect":
                    {
                        var r = controller.CropRect;
                        var inputSize = controller.InputSize;
                        var rx = Convert.ToInt32(r.X);
                        var ry = Convert.ToInt32(r.Y);
                        var rw = Convert.ToInt32(r.Width);
                        var rh = Convert.ToInt32(r.Height);

                        // Each maximum keeps the rectangle inside the input frame. Example: input
                        // 1920x1080 with a crop of 100,50,800,600 gives X at most 1120, Y at most
                        // 480, W at most 1820 and H at most 1030.
                        this.numberAdjustTargetX.MaxValue = inputSize.Width - rw;
                        this.numberAdjustTargetY.MaxValue = inputSize.Height - rh;
                        this.numberAdjustTargetW.MaxValue = inputSize.Width - rx;
                        this.numberAdjustTargetH.MaxValue = inputSize.Height - ry;
                        this.numberAdjustTargetX.SetValueNoChanged(rx);
                        this.numberAdjustTargetY.SetValueNoChanged(ry);
                        this.numberAdjustTargetW.SetValueNoChanged(rw);
                        this.numberAdjustTargetH.SetValueNoChanged(rh);

                        var captureForm = this.btAdjustCrop.Tag as WFormCaptureMask;
                        if (captureForm != null)
                        {
                            // Edits made in the number boxes move the on-screen rectangle while
                            // the capture form is open.
                            captureForm.TargetRectangle = r;
                        }
                    }
                    break;
                case "SelectedAspectRatioIndex":
                    this.comboAdjustAspectRatio.SelectedIndex = controller.SelectedAspectRatioIndex;
                    break;
                case "Adelay":
                    // The delay box is bounded symmetrically by the duration divided by 1000.
                    this.timeAudioDelay.MaxValue = controller.Duration / 1000L;
                    this.timeAudioDelay.MinValue = -this.timeAudioDelay.MaxValue;
                    // The box shows the delay divided by 1000 with its sign flipped, while the
                    // player gets it unflipped. Example: Adelay 2500000 shows -2500 and sends
                    // 2500. Integer division truncates toward zero.
                    this.timeAudioDelay.Value = controller.Adelay / -1000L;
                    MediaLib.SetPlayField<long>(this.PlayID, "adelay", controller.Adelay / 1000L);
                    break;
            }
            controller.Refresh(this.PlayID);
        }

        #endregion

        /// <summary>
        /// Keeps each effect value's track bar and number box in step with the controller, then
        /// refreshes the preview.
        /// </summary>
        void editEffectControllerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var controller = (EditEffectController) sender;
            switch (args.PropertyName)
            {
                case "SpeedOfTrackBar":
                    // The speed track bar has its own controller property, separate from the Speed
                    // value shown in the number box.
                    this.trackBarSpeed.Value = controller.SpeedOfTrackBar;
                    break;
                case "Speed":
                    this.numberSpeed.Value = controller.Speed;
                    // Speed is also pushed straight into the running player, so playback reflects
                    // it without restarting.
                    MediaLib.SetPlayField<double>(this.PlayID, "speed", controller.Speed);
                    break;
                case "Volume":
                    this.trackBarVolume.Value = controller.Volume;
                    this.numberVolume.Value = controller.Volume;
                    break;
                case "Contrast":
                    this.trackBarContrast.Value = controller.Contrast;
                    this.numberContrast.Value = controller.Contrast;
                    break;
                case "Brightness":
                    this.trackBarBrightness.Value = controller.Brightness;
                    this.numberBrightness.Value = controller.Brightness;
                    break;
                case "Saturation":
                    this.trackBarSaturation.Value = controller.Saturation;
                    this.numberSaturation.Value = controller.Saturation;
                    break;
            }
            controller.Refresh(this.PlayID);
        }

        /// <summary>
        /// Mirrors watermark controller changes into the watermark list panel, the position and
        /// size boxes and the mask form in the player's Tag. The mask form may be null, so every
        /// use checks for it first.
        /// </summary>
        void editWatermarkControllerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var controller = (EditWatermarkController) sender;
            var captureForm = this._player.Tag as WFormWatermarksMask;
            switch (args.PropertyName)
            {
                case "IsEnabledMaskEditing":
                    if (captureForm != null)
                    {
                        // Disabling the mask form stops it from taking mouse input while mask
                        // editing is off.
                        captureForm.Enabled = controller.IsEnabledMaskEditing;
                    }
                    break;
                case "OutputSize":
                    if (captureForm != null)
                    {
                        captureForm.SourceOriginalSize = controller.OutputSize;
                    }
                    break;
                case "Watermarks":
                    var watermarks = controller.Watermarks;
                    // The list is rebuilt from scratch. SuspendLayout in a try/finally means
                    // layout resumes even if creating an item throws.
                    this.panelListWatermark.SuspendLayout();
                    try
                    {
                        this.panelListWatermark.Controls.Clear();
                        if (!watermarks.IsNullOrEmpty())
                        {
                            this.panelListWatermark.AddRangeControl(watermarks.ToArray()
                                .Select(
                                    watermark =>
                                    {
                                        // The DPI is re-read for each item, so new items are built
                                        // for the form's current scaling.
                                        DpiEx.RefreshDpi(this, out PointF dpi, out var newDpi);
                                        var control = new WUCItemWatermark(watermark, newDpi)
                                        {
                                            OutSize = controller.OutputSize
                                        };
                                        control.SelectedEvent += (o1, ea) =>
                                        {
                                            // Clicking an item selects its watermark through the
                                            // controller. This raises CurrentWatermark, which
                                            // highlights the item and fills the boxes.
                                            this.ConversionTask.EditWatermarkController.CurrentWatermark =
                                                ((WUCItemWatermark) o1).Watermark;
                                        };
                                        control.ParameterChanged += (o1, ea) =>
                                        {
                                            // When an item edits its watermark's parameters,
                                            // CurrentWatermark is raised by hand so the number
                                            // boxes and the mask form pick up the change.
                                            this.ConversionTask.EditWatermarkController.OnPropertyChanged(
                                                "CurrentWatermark");
                                        };
                                        return control;
                                    }), false);
                        }
                    }
                    finally
                    {
                        this.panelListWatermark.ResumeLayout();
                    }
                    if (captureForm != null)
                    {
                        // The mask form gets the same list and is repainted, so the overlay
                        // matches the list panel.
                        captureForm.Watermarks = watermarks;
                        captureForm.Refresh();
                    }
                    break;
                case "CurrentWatermark":
                    {
                        var watermark = controller.CurrentWatermark;
                        if (watermark != null)
                        {
                            var control =
                                this.panelListWatermark.Controls.OfType<WUCItemWatermark>()
                                    .FirstOrDefault(control1 => control1.Watermark == watermark);
                            if (control != null)
                            {
                                var watermarkControl = control;
                                // The argument is true only for a text watermark whose text is
                                // null or empty.
                                watermarkControl.SelectThis((control.Watermark?.Type == WatermarkType.Text) &&
                                                            string.IsNullOrEmpty(control.Watermark.Text));
                                this.panelListWatermark.ScrollControlIntoView(control);
                            }
                            var outSize = controller.OutputSize;
                            // The watermark rectangle is stored as fractions of the output size
                            // and turned into pixels here. Example: X 0.25 and Width 0.5 at
                            // 1280x720 give x 320 and w 640, so X may go up to 640 and W up to
                            // 960. checked makes an out-of-range result throw rather than wrap.
                            var x = checked((long)Math.Round(watermark.Rectangle.X * outSize.Width));
                            var y = checked((long)Math.Round(watermark.Rectangle.Y * outSize.Height));
                            var w = checked((long)Math.Round(watermark.Rectangle.Width * outSize.Width));
                            var h = checked((long)Math.Round(watermark.Rectangle.Height * outSize.Height));
                            // A selected watermark must be at least 2 pixels wide and 2 pixels
                            // high.
                            this.numberWatermarkTargetW.MinValue = this.numberWatermarkTargetH.MinValue = 2;
                            this.numberWatermarkTargetX.MaxValue = outSize.Width - w;
                            this.numberWatermarkTargetY.MaxValue = outSize.Height - h;
                            this.numberWatermarkTargetW.MaxValue = outSize.Width - x;
                            this.numberWatermarkTargetH.MaxValue = outSize.Height - y;
                            this.numberWatermarkTargetX.SetValueNoChanged(x);
                            this.numberWatermarkTargetY.SetValueNoChanged(y);
                            this.numberWatermarkTargetW.SetValueNoChanged(w);
                            this.numberWatermarkTargetH.SetValueNoChanged(h);
                            this.trackBarWatermarkTransparency.Value = watermark.Transparency;
                        }
                        else
                        {
                            // With nothing selected, the minimums drop to 0 so that the boxes can
                            // be reset to zero.
                            this.numberWatermarkTargetW.MinValue = this.numberWatermarkTargetH.MinValue = 0;
                            this.numberWatermarkTargetX.Value = 0;
                            this.numberWatermarkTargetY.Value = 0;
                            this.numberWatermarkTargetW.Value = 0;
                            this.numberWatermarkTargetH.Value = 0;
                            this.trackBarWatermarkTransparency.Value = 0;
                        }
                        if (captureForm != null)
                        {
                            captureForm.Refresh();
                        }
                    }
                    break;
                case "Transparency":
                    this.trackBarWatermarkTransparency.Value = controller.Transparency;
                    break;
            }
            controller.Refresh(this.PlayID);
        }

        void editSubtitleControllerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
        }
    }
}
