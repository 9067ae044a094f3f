/*
 * Wires the main form's lifecycle, playback and keyboard hooks from the player base form, plus
 * static helpers and localized captions for the MV page. A play-state change from null to a value
 * rebuilds the watermark overlay, which is kept in the player's Tag, and the reverse change
 * disposes it. ResetWatermark creates the overlay hidden and disabled, sizes it from the output
 * preset, ties its visibility to the convert tab and shows it only when watermarks exist. Space
 * and Ctrl+A are handled here unless a TextBox has focus. The static helpers build window,
 * application/license and URL info from Program and Global settings.
 */
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.License;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Model.Controller;
using Zenvitor.VideoConverter.WControl;
using log4net;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter
{
    partial class FormMain : Zenvitor.VideoConverter.WControl.WFormPlayerBase
    {
        /// <summary>
        /// The refresh timer is disposed only on the disposing path, before the base form releases
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._timerRefresh.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnShown(EventArgs e)
        {
            // Exceptions from the base OnShown are logged and shown in a message box rather than
            // rethrown.
            try
            {
                base.OnShown(e);
            }
            catch (Exception ex)
            {
                Log.E(ex);
                MessageBox.Show(ex.ToString());
            }
        }

        protected override void OnPlayChanged(bool? oldValue, bool? newValue)
        {
            base.OnPlayChanged(oldValue, newValue);
            // Only the null-to-value and value-to-null transitions act here; a change from false
            // to true or back leaves the current overlay in place.
            if (oldValue == null && newValue != null)
            {
                this.ResetWatermark();
            }
            else
            {
                if (oldValue != null && newValue == null)
                {
                    var mask = _player.Tag as Zenvitor.VideoConverter.WControl.WFormWatermarksMask;
                    if (mask != null)
                    {
                        // Tag is cleared before Close so nothing else picks up a mask that is
                        // being closed. Dispose closes it: Mono ignores Close on a disabled form.
                        _player.Tag = null;
                        mask.Dispose();
                    }
                }
            }
        }

        protected override void OnPlayerCloseEvent(bool isNormal)
        {
            base.OnPlayerCloseEvent(isNormal);
            // After playback closes, the placeholder image is restored, centered, and Refresh
            // repaints it at once.
            this._player.SizeMode = PictureBoxSizeMode.CenterImage;
            this._player.Image = Resources.Images.player_pic;
            this._player.Refresh();
            // A close with isNormal false is logged as a playback error.
            if (!isNormal)
            {
                Log.E("VideoPlay Error (main)");
            }
        }

        private void ResetWatermark()
        {
            // Any existing overlay is detached and disposed first, so the Tag holds at most one
            // overlay.
            var mask = _player.Tag as Zenvitor.VideoConverter.WControl.WFormWatermarksMask;
            if (mask != null)
            {
                _player.Tag = null;
                mask.Dispose();
            }
            // SourceOriginalSize is Size.Empty when any link from ConversionTask to Video is null;
            // otherwise it takes the preset's dimensions, for example 1280 x 720.
            var mask2 = new Zenvitor.VideoConverter.WControl.WFormWatermarksMask(_player)
            {
                SourceOriginalSize = this.ConversionTask?.ConvertTask?.OutputPreset?.Video == null ? Size.Empty : new System.Drawing.Size(this.ConversionTask.ConvertTask.OutputPreset.Video.Width, this.ConversionTask.ConvertTask.OutputPreset.Video.Height),
                Visible = false,
                Enabled = false
            };
            _player.Tag = mask2;
            // The overlay's Visible follows the convert tab's Visible, and with
            // DataSourceUpdateMode.Never the overlay's own value is not written back to the tab.
            mask2.AddDataBinding(control => control.Visible, this._tabPageConvert, control => control.Visible, false, DataSourceUpdateMode.Never);
            // Comparing with false skips the block when ConversionTask is null, because the lifted
            // result is then null rather than false; EditWatermarkController itself is not
            // null-checked.
            if (this.ConversionTask?.EditWatermarkController.Watermarks.IsNullOrEmpty() == false)
            {
                mask2.Watermarks = this.ConversionTask.EditWatermarkController.Watermarks;
                mask2.Show();
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Space:
                    // With a TextBox focused, Space falls through to the base handler so a space
                    // can be typed; returning true marks the key as consumed.
                    if (!(ActiveControl is TextBox))
                    {
                        Play = !Play;
                        return true;
                    }
                    break;

                case Keys.Control | Keys.A:
                    if (!(ActiveControl is TextBox))
                    {
                        if (_panelStartAreaPage.Visible)
                        {
                            // Each conversion item is selected through BeginInvokeIfRequired,
                            // which queues the change on the control's thread from the parallel
                            // query.
                            _panelStartAreaPage.Controls.AsParallel().OfType<WUCItemTaskConversion>()
                                .ForAll(control => control.BeginInvokeIfRequired(new Action<WUCItemTaskConversion>(task => task.Selected = true), control));
                        }
                        // Ctrl+A is consumed even when the start panel is hidden and nothing gets
                        // selected.
                        return true;
                    }
                    break;
            }
            return base.ProcessDialogKey(keyData);
        }

        private static CommWindowInfo GetCommWindowInfo()
        {
            // Program.MainForm must exist when this runs, since its Handle is read directly.
            return new CommWindowInfo
            {
                Handle = Program.MainForm.Handle,
                Icon = IconHelper.EntryAssemblyIcon
            };
        }

        private static CommAppInfo GetCommAppInfo()
        {
            bool activate;
            // Licenses are stored in the application directory only when the ConfigDirectory
            // setting is exactly "1"; a missing or other value selects the AppData directory.
            CommAppInfo commApp = new CommAppInfo() { AppID = Global.AppID, Type = Program.AppSettings.AppType, Version = Program.AppSettings.Version, Language = Program.AppSettings.Language, LicenseCompare = Component.ConfigFile.Register.LicenseComparer, LicenseSaveLocation = string.Equals(ConfigurationManager.AppSettings["ConfigDirectory"], "1")? enumLicenseLocation.ApplicationDirectory : enumLicenseLocation.AppDataDirectory   };
            // Activation is set for volume-licensed builds or for app type "freesoft100", compared
            // without regard to case.
            activate = commApp.IsVolType || string.Equals(commApp.Type, "freesoft100", StringComparison.OrdinalIgnoreCase);
            commApp.ActivateType = (enumAppActivateType)(activate ? 1 : 3);
            // Logs the chosen activation type and license location.
            AnotarLogger.InfoFormat("Method: 'CommAppInfo GetCommAppInfo()'. " + "Register: {0}, {1}", new object[] { commApp.ActivateType, commApp.LicenseSaveLocation });
            return commApp;
        }

        private static CommUrlInfo GetCommUrlInfo()
        {
            var pi = Global.CommInfo;
            // Renew and Order both point to the store URL.
            return new CommUrlInfo()
            {
                Home = pi.ProductUrl,
                Forum = pi.ForumUrl,
                FAQ = pi.FAQUrl,
                Support = pi.SupportUrl,
                Renew = pi.StoreUrl,
                Order = pi.StoreUrl
            };
        }

        //Controller属性
        private MVController Controller
        {
            // Every access returns the same shared singleton instance.
            get { return Singleton<MVController>.Instance; }
        }


        //加载文件转MV部分相关UI的值
        private void LoadTextMv()
        {
            btMvEffect.Text = Lang.Get("tab_mv_effect"); //转场
            btMveMusic.Text = Lang.Get("tab_mv_music"); //背景音乐
            btMvSize.Text = Lang.Get("tab_mv_size"); //视频设置
            btMvPicMusic.Text = Lang.Get("mv_add_music");
            rbSizeCustom.Text = Lang.Get("mv_size_custom");
            lblSizeCustom.Text = Lang.Get("tab_mv_size");
            lblSizeSetDuration.Text = Lang.Get("mv_set_duration") + ":";
            btSizeCustomSave.Text = Lang.Get("mv_save_options");
            btMvPicAdd.Text = Lang.Get("mv_add_pic");
            btMvPicClear.Text = Lang.Get("mv_clear_pic");
            btMvPreview.Text = Lang.Get("preview");
            btMvSave.Text = Lang.Get("mv_save");
            // The count reflects the list view at the moment this method is called, so the label
            // shows a snapshot, for example "<pics label>: 3".
            lblJobs.Text = string.Format("{0}: {1}", Lang.Get("pics"), listViewPictures.Items.Count);
            // The suggested size is appended after a run of spaces only when it is not empty, for
            // example "... 1920 x 1080".
            rbSizeSuggested.Text = Lang.Get("mv_size_suggested") + (Controller.SuggestedSize.IsEmpty
                ? string.Empty
                : "        " + Controller.SuggestedSize.Width + " x " + Controller.SuggestedSize.Height);
        }
    }
}
