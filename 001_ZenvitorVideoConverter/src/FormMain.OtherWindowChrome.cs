/*
 * Wires the main window's custom title-bar chrome and its record-related event handlers.
 * InitControlBox looks up the top and middle frame panels by key and attaches closures that share
 * three locals: the alert flag, the unread message count and one brush. Passport events, a
 * five-second polling interval and two paint handlers all read or write that shared state. It also
 * binds the maximize check box to WindowState and four toolbar check boxes to the selected index
 * of TabToolbarPanels. The static helpers below handle record toolbar and menu events, editing in
 * the record file grid, and tests on menu item tags.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.Passport;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Enum;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.ScreenRecorder;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.Infrastructure.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoConverter.SubForm;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.VideoConverter
{
    internal partial class FormMain : WFormPlayerBase
    {
        #region 初始化界面

        /// <summary>
        /// Needs panelFrame, WButtonMax, TabToolbarPanels, the tool buttons and passportIconBox to
        /// exist already. Each keyed control lookup can yield null, and the wiring that depends on
        /// a missing control is then skipped.
        /// </summary>
        private void InitControlBox()
        {
            #region 界面控制

            // Stays null when the keyed lookup fails; later uses go through ?. so repaints and
            // passport wiring are then skipped.
            WImagePanel panelTopFrame = null;

            // Captured by reference in every closure below, so a write from any handler is seen by
            // the paint handler on its next repaint.
            bool showAccountAlert = false;
            // Created once and shared by both paint handlers, so each paint draws with the same
            // brush.
            var brushAlert = new SolidBrush(Global.AlertCircleBrushColor);
            // Holds passport.Message from the most recent update; the dot is drawn while this is
            // greater than zero.
            int newMessageCount = 0;

            {
                //界面控制
                panelTopFrame = panelFrame.Controls[UIHelper.PANEL_TOP_FRAME] as WImagePanel;
                if (panelTopFrame != null)
                {
                    // SynchronizingObject is set to the form, so Elapsed is raised through the
                    // form and Refresh runs on the UI thread rather than on a pool thread. The
                    // 5000 ms period matches the polling interval below, so a flag changed by
                    // polling is painted within about five seconds even without an explicit
                    // Refresh.
                    var timerReapint = new System.Timers.Timer();
                    timerReapint.Interval = 5000;
                    timerReapint.Elapsed += (sender, args) => panelTopFrame.Refresh();
                    timerReapint.SynchronizingObject = this;
                    timerReapint.Start();

                    panelTopFrame.Paint += (sender, args) =>
                    {
                        if (showAccountAlert)
                        {
                            Control control = sender as Control;
                            if (control != null)
                            {
                                Graphics g = args.Graphics;
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                Rectangle r = control.ClientRectangle;
                                // Worked example: with an 800x40 client area the ellipse spans x
                                // 786.5 to 792.5 and y 26.5 to 32.5. That is a 6-pixel dot whose
                                // edges sit 7.5 px in from the bottom-right corner.
                                g.FillEllipse(brushAlert, RectangleF.FromLTRB(r.Right - 13.5f, r.Bottom - 13.5f, r.Right - 7.5f, r.Bottom - 7.5f));
                            }
                        }
                    };

                    // Draws the same dot at the same spot for unread messages. When both
                    // conditions hold, the dot is painted twice in place, so one dot stands for
                    // either state.
                    panelTopFrame.Paint += (sender, args) =>
                    {
                        if (newMessageCount > 0)
                        {
                            Control control = sender as Control;
                            if (control != null)
                            {
                                Graphics g = args.Graphics;
                                g.SmoothingMode = SmoothingMode.AntiAlias;
                                Rectangle r = control.ClientRectangle;
                                g.FillEllipse(brushAlert, RectangleF.FromLTRB(r.Right - 13.5f, r.Bottom - 13.5f, r.Right - 7.5f, r.Bottom - 7.5f));
                            }
                        }
                    };
                }

                // If WButtonMax is not a WImageCheckBox, the maximize sync, tooltip and tab
                // resizing below are all skipped.
                var btMax = WButtonMax as WImageCheckBox;
                var panelMiddleFrame = panelFrame.Controls[UIHelper.PANEL_MIDDLE_FRAME] as WImagePanel;
                var tabMiddleFrame = panelMiddleFrame?[UIHelper.PANEL_MIDDLE_FRAME_TAB] as WImageTabControl;
                if (btMax != null) 
                {
                    // Keeps btMax.Checked in step when the window is maximized or restored other
                    // than through the button. Minimized is ignored, so the button keeps its last
                    // state while minimized.
                    this.SizeChanged += (sender, args) =>
                    {
                        if (WindowState != FormWindowState.Minimized)
                        {
                            btMax.Checked = WindowState == FormWindowState.Maximized;
                        }
                    };
                    // The tooltip offers the action opposite to the current state, read from
                    // WindowState at the moment CheckedChanged fires.
                    btMax.CheckedChanged += delegate
                    {
                        btMax.InvokeIfRequired(new Action(delegate
                        {
                            ToolTip.SetToolTip(btMax, WindowState == FormWindowState.Maximized ? Lang.Get("main_tip_restore") : Lang.Get("main_tip_max"));
                        }));
                    };

                    if (panelMiddleFrame != null && tabMiddleFrame != null)
                    {
                        // Sizes the tab control so that its display (page) area exactly covers the
                        // middle panel's client area, pushing headers and borders outside.
                        // Example: a panel of 0,0,600,400, a tab client area of 0,0,500,300 and a
                        // display area of 4,24,496,296 give bounds of -4,-24,604,404.
                        EventHandler resizeTab = (sender, args) =>
                        {
                            // Any layout exception is logged with Log.E and swallowed, so it does
                            // not escape the event handler.
                            try
                            {
                                var panelRectangle = panelMiddleFrame.ClientRectangle;
                                var tabRectangle = tabMiddleFrame.ClientRectangle;
                                var displayRectangle = tabMiddleFrame.DisplayRectangle;
                                tabMiddleFrame.Bounds = Rectangle.FromLTRB(
                                    panelRectangle.Left + tabRectangle.Left - displayRectangle.Left,
                                    panelRectangle.Top + tabRectangle.Top - displayRectangle.Top,
                                    panelRectangle.Right + tabRectangle.Right - displayRectangle.Right,
                                    panelRectangle.Bottom + tabRectangle.Bottom - displayRectangle.Bottom);
                            }
                            catch (Exception e)
                            {
                                Log.E(e);
                            }
                        };

                        // Shown runs the resize once real sizes are known; after that it reruns on
                        // each maximize toggle. Only these two events trigger it here.
                        this.Shown += resizeTab;
                        btMax.CheckedChanged += resizeTab;
                    }
                }

                //用户中心
                var btAccount = panelTopFrame?[UIHelper.BUTTON_ACCOUNT] as WImageButton;
                var btMessage = panelTopFrame?[UIHelper.BUTTON_MESSAGE] as WImageButton;
                var btMenu = panelTopFrame?[UIHelper.BUTTON_MENU] as WImageButton;
                var btMin = panelTopFrame?[UIHelper.BUTTON_MIN] as WImageButton;
                var btClose = panelTopFrame?[UIHelper.BUTTON_CLOSE] as WImageButton;
                var pnlControlBox = panelTopFrame?[UIHelper.PANEL_TOP_FRAME_CONTROL_BOX] as WImageTableLayoutPanel;
                Passport passport = passportIconBox.Passport;
                // Every control and the passport must be present, otherwise no account or message
                // wiring happens. Inside this block the later btAccount null checks therefore
                // always pass.
                if (btAccount != null && btMessage != null && btMenu != null && btMin != null && btClose != null && pnlControlBox != null && passport != null)
                {
                    // AccountExpired raises the flag and swaps in the alert image. Any other
                    // status clears the flag and restores the theme image.
                    passport.OnAccountStatusChanged += (o, eventArgs) =>
                    {
                        if (eventArgs.NewStatus == eAccountStatus.AccountExpired)
                        {
                            showAccountAlert = true;
                            if (btAccount != null)
                            {
                                btAccount.Image = ImageExt.ScaleImage(
                                    Resources.Images.account_normal_alert, new Size(32, 32),
                                    ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false);
                            }
                        }
                        else
                        {
                            showAccountAlert = false;
                            if (btAccount != null)
                            {
                                btAccount.Image = WThemeManager.CommonStyle["common_account_center_0"].Image.Img;
                            }
                        }
                        panelTopFrame?.Refresh();
                    };
                    // Builds the tooltip from the status text given by EnumStatusPresenter, adding
                    // the account name on a new line when it is non-empty.
                    Action updateAccountTip = () =>
                    {
                        if (btAccount != null)
                        {
                            ToolTip.SetToolTip(btAccount,
                                EnumStatusPresenter.Instance[passport.AccountStatus] +
                                (!string.IsNullOrEmpty(passport.Account) ? Environment.NewLine + passport.Account : ""));
                        }
                    };
                    // Called once now so the tooltip exists before any status change; the handler
                    // below keeps it current.
                    updateAccountTip();
                    passport.OnAccountStatusChanged += delegate { updateAccountTip(); };

                    // Runs every 5000 ms and recomputes the alert flag only from IsLogin and
                    // PassportAccountWillExpire. Its result overwrites whatever the status and
                    // will-expire handlers set. For example, an AccountExpired alert is cleared on
                    // the next tick unless PassportAccountWillExpire is also true.
                    ThreadExt.SetInterval(() =>
                    {
                        if (passport.IsLogin && passport.PassportAccountWillExpire)
                        {
                            showAccountAlert = true;
                            if (btAccount != null)
                            {
                                btAccount.Image = ImageExt.ScaleImage(Resources.Images.account_normal_alert, new Size(32, 32),
                                    ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false);
                            }
                        }
                        else
                        {
                            showAccountAlert = false;
                            if (btAccount != null)
                            {
                                btAccount.Image = WThemeManager.CommonStyle["common_account_center_0"].Image.Img;
                            }
                        }
                        
                        // The message count is fetched only while logged in with a Valid account.
                        // Otherwise newMessageCount keeps its last value, and so does the dot.
                        if (passport.IsLogin && passport.AccountStatus == eAccountStatus.Valid)
                        {
                            passport.GetMessageCount(
                                (id, data, ex, over) =>
                                {
                                    // Only a completed GetMessageCount job with data and no
                                    // exception updates the count. Failed calls leave the count
                                    // and the icon unchanged.
                                    if (id == AsyncJobIdCollection.GetMessageCount && data != null && ex == null)
                                    {
                                        // The count is read from passport.Message rather than from
                                        // data, so the passport is expected to have stored it
                                        // before the callback runs.
                                        newMessageCount = passport.Message;
                                        if (newMessageCount > 0)
                                        {
                                            btMessage.Image = ImageExt.ScaleImage(Resources.Images.message_safe, new Size(32, 32),
                                                ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false);
                                        }
                                        else
                                        {
                                            // A null image hides the message icon while there are
                                            // no unread messages.
                                            btMessage.Image = null;
                                        }
                                        panelTopFrame?.Refresh();
                                    }
                                });
                        }
                    }, TimeSpan.FromSeconds(5).TotalMilliseconds);

                    // Raises the alert at once when the passport signals an upcoming expiry. The
                    // next polling tick reassesses the flag from PassportAccountWillExpire.
                    passport.OnPassportAccountWillExpire += (o, eventArgs) =>
                    {
                        showAccountAlert = true;
                        btAccount?.InvokeIfRequired(new Action(() =>
                        {
                            btAccount.Image = ImageExt.ScaleImage(Resources.Images.account_normal_alert, new Size(32, 32),
                                ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false);
                        }));
                        panelTopFrame?.Refresh();
                    };

                    // Performs the same count, icon and repaint update as the polling callback,
                    // driven by the passport event instead of the timer.
                    passport.OnPassportMessageAvaliable += (sender, args) =>
                    {
                        newMessageCount = passport.Message;

                        if (newMessageCount > 0)
                        {
                            btMessage.Image = ImageExt.ScaleImage(Resources.Images.message_safe, new Size(32, 32),
                                ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false);
                        }
                        else
                        {
                            btMessage.Image = null;
                        }

                        panelTopFrame?.Refresh();
                    };

                    // Marking messages read lowers passport.Message. The same update then hides
                    // the icon and dot once the count reaches zero.
                    passport.OnPassportMessageMarkedRead += (sender, args) =>
                    {
                        newMessageCount = passport.Message;
                        if (newMessageCount > 0)
                        {
                            btMessage.Image = ImageExt.ScaleImage(Resources.Images.message_safe, new Size(32, 32),
                                ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false);
                        }
                        else
                        {
                            btMessage.Image = null;
                        }

                        panelTopFrame?.Refresh();
                    };
                }

                #endregion


                #region 事件处理

                if (btMax != null)
                {
                    // Two-way binding between btMax.Checked and the form's WindowState. Format
                    // turns the window state into a bool, and Parse turns a click back into a
                    // window state.
                    var bindingMax = new Binding("Checked", this, "WindowState", true, DataSourceUpdateMode.OnPropertyChanged);
                    bindingMax.Format += (sender, args) =>
                    {
                        // Only Normal and Maximized are converted to a bool; a Minimized value is
                        // left unmapped.
                        if ((FormWindowState)args.Value != FormWindowState.Minimized)
                        {
                            args.Value = (FormWindowState)args.Value == FormWindowState.Maximized;
                        }
                    };
                    bindingMax.Parse += (sender, args) =>
                    {
                        // Checked maps to Maximized and unchecked to Normal, so the button can
                        // never minimize the window.
                        args.Value = Convert.ToBoolean(args.Value) ? FormWindowState.Maximized : FormWindowState.Normal;
                    };
                    btMax.DataBindings.Add(bindingMax);
                }

                // Repaints the tab control whenever its selected index changes.
                this.TabToolbarPanels.SelectedIndexChanged += (sender, args) => { ((Control)sender).Invalidate(); };

                // The four tool buttons act as a radio group over SelectedIndex. Each binding's
                // Format checks its button only when the index equals that button's own value: 0
                // for clip, 1 for Ntpls, 2 for rotate and 3 for Ntplqy.
                var bindingClip = new Binding("Checked", TabToolbarPanels, "SelectedIndex", true, DataSourceUpdateMode.OnPropertyChanged);
                bindingClip.Format += (sender, args) => { args.Value = Convert.ToInt32(args.Value) == 0; };
                bindingClip.Parse += (sender, args) =>
                {
                    // Checking writes this button's index. Unchecking writes back the current
                    // index, so it never changes the tab. Example: with tab 2 shown, checking
                    // btToolClip sets the index to 0, and btToolRotate's Format then clears its
                    // own check.
                    args.Value = Convert.ToBoolean(args.Value) ? 0 : ((TabControl)((Binding)sender).DataSource).SelectedIndex;
                };
                btToolClip.DataBindings.Add(bindingClip);

                // Same pattern for index 1.
                var bindingNtpls = new Binding("Checked", TabToolbarPanels, "SelectedIndex", true, DataSourceUpdateMode.OnPropertyChanged);
                bindingNtpls.Format += (sender, args) => { args.Value = Convert.ToInt32(args.Value) == 1; };
                bindingNtpls.Parse += (sender, args) =>
                {
                    args.Value = Convert.ToBoolean(args.Value) ? 1 : ((TabControl)((Binding)sender).DataSource).SelectedIndex;
                };
                btToolNtpls.DataBindings.Add(bindingNtpls);

                var bindingRotate = new Binding("Checked", TabToolbarPanels, "SelectedIndex", true, DataSourceUpdateMode.OnPropertyChanged);
                bindingRotate.Format += (sender, args) => { args.Value = Convert.ToInt32(args.Value) == 2; };
                bindingRotate.Parse += (sender, args) =>
                {
                    args.Value = Convert.ToBoolean(args.Value) ? 2 : ((TabControl)((Binding)sender).DataSource).SelectedIndex;
                };
                btToolRotate.DataBindings.Add(bindingRotate);

                var bindingNtplqy = new Binding("Checked", TabToolbarPanels, "SelectedIndex", true, DataSourceUpdateMode.OnPropertyChanged);
                bindingNtplqy.Format += (sender, args) => { args.Value = Convert.ToInt32(args.Value) == 3; };
                bindingNtplqy.Parse += (sender, args) =>
                {
                    args.Value = Convert.ToBoolean(args.Value) ? 3 : ((TabControl)((Binding)sender).DataSource).SelectedIndex;
                };
                btToolNtplqy.DataBindings.Add(bindingNtplqy);

                #endregion
            }
        }

        /// <summary>
        /// Forwards the pause, stop and hide buttons of the record toolbar to the matching
        /// RecordProcessor calls.
        /// </summary>
        private void InitRecordEvents()
        {
            #region 录制工具条事件

            ToolbarRecord.ButtonPauseClick += ((o, eventArgs) => RecordProcessor.PauseOrResume());
            ToolbarRecord.ButtonStopClick += ((o, eventArgs) => RecordProcessor.StopRecording());
            ToolbarRecord.ButtonHideClick += ((o, eventArgs) => RecordProcessor.ShowOrHideToolbar());

            #endregion
        }

        #endregion

        #region 事件处理程序

        /// <summary>
        /// Disables image scaling for each added item, so its image is drawn at its own size, such
        /// as the 16x16 images set in RecordMenu_Opening.
        /// </summary>
        private static void RecordToolStrip_ItemAdded(object o, ToolStripItemEventArgs eventArgs)
        {
            eventArgs.Item.ImageScaling = ToolStripItemImageScaling.None;
        }

        /// <summary>
        /// Runs just before the record menu opens, so its items reflect the recorder state at that
        /// moment.
        /// </summary>
        private static void RecordMenu_Opening(object o, CancelEventArgs eventArgs)
        {
            var menu = o as ToolStrip;
            if (menu != null)
            {
                if (RecordProcessor.IsRecording)
                {
                    // Looked up by item name; if no item has that name, the text and image update
                    // is skipped.
                    ToolStripItem itemPauseResume = menu.Items["recording_pause_resume"];
                    if (itemPauseResume != null)
                    {
                        // While paused, the item offers Resume with the start icon; otherwise it
                        // offers Pause with the pause icon.
                        itemPauseResume.Text = RecordProcessor.Paused ? Lang.Get("RecRecordResume") : Lang.Get("pause");
                        itemPauseResume.Image = RecordProcessor.Paused
                            ? ImageExt.ScaleImage(Resources.Images.recording_start, new Size(16, 16),
                                ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false)
                            : ImageExt.ScaleImage(Resources.Images.recording_pause, new Size(16, 16),
                                ImageLayout.Zoom, InterpolationMode.HighQualityBicubic, false);
                    }
                }
                // Items whose Tag equals KeyTabRecord are shown only while recording. Calling
                // Equals on KeyTabRecord means items with a null Tag simply do not match.
                menu.Items.OfType<ToolStripItem>()
                    .Where(item => KeyTabRecord.Equals(item.Tag))
                    .ForEach(item => item.Visible = RecordProcessor.IsRecording);
            }
        }

        /// <summary>
        /// Reloads both the app info and the URL info into CommInfo each time the subscribed event
        /// fires.
        /// </summary>
        private static void RefreshCommInfo(object sender, EventArgs e)
        {
            CommInfo.AppInfo = GetCommAppInfo();
            CommInfo.UrlInfo = GetCommUrlInfo();
        }

        /// <summary>
        /// Delegates to Updater.CheckSilent.
        /// </summary>
        private static void CheckUpdateSilently()
        {
            Updater.CheckSilent();
        }

        /// <summary>
        /// Opens the URL held in Global.OrderPage.
        /// </summary>
        private static void OpenOrderPage(object sender, EventArgs e)
        {
            Global.OrderPage.OpenUrl();
        }

        /// <summary>
        /// Matches the FormClosed handler signature and releases the recorder through
        /// RecordProcessor.Uninitialize.
        /// </summary>
        private static void UninitializeRecorder(object sender, FormClosedEventArgs args)
        {
            RecordProcessor.Uninitialize();
        }

        /// <summary>
        /// The webcam toolbar opens only when no recording is in progress; otherwise the call does
        /// nothing.
        /// </summary>
        private static void ShowWebcamToolbar()
        {
            if (!RecordProcessor.IsRecording)
            {
                FormRecordToolbarWebcam.ShowForm(null);
            }
        }

        /// <summary>
        /// Keeps a dropdown open when one of its items is clicked, so several items can be toggled
        /// in one opening. Any other close reason closes it as usual.
        /// </summary>
        private static void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs args)
        {
            args.Cancel = args.CloseReason == ToolStripDropDownCloseReason.ItemClicked;
        }

        #endregion

        #region 录制文件列表

        private static bool IsRecordFileRow(DataGridViewRow row)
        {
            // True only for rows bound to a VideoRecordFile; rows with no bound item give false.
            return row.DataBoundItem is VideoRecordFile;
        }

        private static VideoRecordFile GetRecordFile(DataGridViewRow row)
        {
            // Returns null for rows bound to anything else.
            return row.DataBoundItem as VideoRecordFile;
        }

        private static RecordAVFile GetRecordData(VideoRecordFile recordFile)
        {
            // The caller must pass a non-null file, since the method reads Data directly.
            return recordFile.Data;
        }

        private static bool IsOperableRecordFile(VideoRecordFile file)
        {
            // The short-circuit order checks for nulls before Exists and CanOperate are read from
            // the data.
            return file != null && file.Data != null && file.Data.Exists && file.Data.CanOperate;
        }

        private static VideoRecordFile CreateRecordFile(RecordAVFile file)
        {
            return new VideoRecordFile(file);
        }

        /// <summary>
        /// DataGridView can reuse its editing TextBox, so the grid's Tag, when it is a
        /// ConcurrentDictionary, serves as a set of boxes that already have handlers. TryAdd
        /// succeeds only the first time a box is seen, so handlers are attached once per box.
        /// Without such a Tag, the handlers are attached again each time the editor is shown.
        /// </summary>
        private static void RecordGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs args)
        {
            var textBox = args.Control as TextBox;
            if (textBox != null)
            {
                var grid = sender as DataGridView;
                var registered = grid?.Tag as ConcurrentDictionary<TextBox, object>;
                if (registered != null)
                {
                    if (registered.TryAdd(textBox, null))
                    {
                        AttachFileNameEditing(textBox);
                    }
                }
                else
                {
                    AttachFileNameEditing(textBox);
                }
                // Moves focus into the editor so typing goes straight to the file name.
                textBox.Focus();
            }
        }

        private static void AttachFileNameEditing(TextBox textBox)
        {
            textBox.KeyPress += (o, eventArgs) =>
            {
                // Blocks characters that are invalid in file names. On Windows that set includes
                // control characters such as backspace, so backspace is exempted to keep deleting
                // possible.
                eventArgs.Handled = eventArgs.KeyChar != '\b' && Path.GetInvalidFileNameChars().Contains(eventArgs.KeyChar);
            };
            // Double-clicking selects the whole name so it can be replaced in one step.
            textBox.DoubleClick += (o, eventArgs) =>
            {
                ((TextBox)o).SelectAll();
            };
        }

        /// <summary>
        /// After an edit ends, the cell is set back to read-only. Both indexes are checked against
        /// the grid's counts through Between before the cell is fetched.
        /// </summary>
        private static void RecordGrid_CellEndEdit(object sender, DataGridViewCellEventArgs args)
        {
            var grid = sender as DataGridView;
            if (grid != null && args.RowIndex.Between(-1, grid.RowCount) && args.ColumnIndex.Between(-1, grid.ColumnCount))
            {
                DataGridViewCell cell = grid[args.ColumnIndex, args.RowIndex];
                // The loop stops as soon as ReadOnly reads back true. Counting current from 100
                // down to 0 bounds it to 101 attempts, and the checked subtraction cannot overflow
                // in that range.
                int retry = 100;
                int current;
                do
                {
                    cell.ReadOnly = true;
                    if (cell.ReadOnly)
                    {
                        break;
                    }
                    current = retry;
                    retry = checked(current - 1);
                } while (current > 0);
            }
        }

        /// <summary>
        /// Selects only the row at args.RowIndex after clearing any previous selection, so after a
        /// batch add just the first new row is selected.
        /// </summary>
        private static void RecordGrid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs args)
        {
            var grid = sender as DataGridView;
            if (grid != null)
            {
                grid.ClearSelection();
                grid.Rows[args.RowIndex].Selected = true;
            }
        }

        #endregion

        #region 菜单项

        /// <summary>
        /// A Tag that is not an enumAudioInput falls back to 1, so such items never count as zero.
        /// </summary>
        private static bool IsAudioInputItemZero(ToolStripMenuItem menuItem)
        {
            var value = menuItem.Tag as enumAudioInput?;
            return (value.HasValue ? (int)value.GetValueOrDefault() : 1) == 0;
        }

        /// <summary>
        /// A pure type test on the Tag; a null Tag gives false.
        /// </summary>
        private static bool IsAudioInputItem(ToolStripMenuItem menuItem)
        {
            return menuItem.Tag is enumAudioInput;
        }

        /// <summary>
        /// Same fallback to 1 as above, so an item whose Tag is not an enumRecType never matches 2
        /// here or 5 below.
        /// </summary>
        private static bool IsRecTypeItemTwo(ToolStripMenuItem menuItem)
        {
            var value = menuItem.Tag as enumRecType?;
            return (value.HasValue ? (int)value.GetValueOrDefault() : 1) == 2;
        }

        private static bool IsRecTypeItemFive(ToolStripMenuItem menuItem)
        {
            var value = menuItem.Tag as enumRecType?;
            return (value.HasValue ? (int)value.GetValueOrDefault() : 1) == 5;
        }

        #endregion
    }
}
