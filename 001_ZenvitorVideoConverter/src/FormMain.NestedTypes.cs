/*
 * Sets up FormMain's startup behaviour through nested handler classes. StartupHandlers builds the
 * tray icon and its context menu, initialises the passport and account features, starts a one-shot
 * timer that runs the silent update and registration checks, and adjusts the maximise button and
 * player margin when the size changes. The scope classes hold the menu items, control or buy
 * button that the event lambdas need, and each reapplies its localized strings when
 * Lang.CurrentLanguageChanged fires. RecordPageHandlers starts region, fullscreen, around-mouse
 * and audio recordings by preparing an IRecord and handing it to its DoRecord delegate, and builds
 * the per-screen and preset-size menu items that trigger them. The delegate fields (LoadText,
 * DoRecord, RecordFullscreen, RecordAroundMouse and others) must be assigned before the events
 * that invoke them fire.
 */
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.Passport;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.ScreenRecorder;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.SubForm;
using Zenvitor.VideoConverter.WControl;
using log4net;
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Management;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;

namespace Zenvitor.VideoConverter
{
    partial class FormMain : WFormPlayerBase
    {
        private sealed partial class StartupHandlers
        {
            private static log4net.ILog AnotarLogger = log4net.LogManager.GetLogger(typeof (FormMain));

            /// <summary>
            /// Builds the window shadow, the tray context menu and the NotifyIcon, then applies all
            /// localized texts once. It also subscribes to language changes so the same texts are
            /// reapplied later. The menu items are stored in a TrayMenuScope so that its ApplyText
            /// can set their captions after they are created.
            /// </summary>
            internal void SetUpTrayAndTexts(object sender, EventArgs args)
            {
                var context = new TrayMenuScope();
                context.owner = this;

                // A custom shadow is sized only when the system shadow is not used. The thickness
                // scales 16 by the x factor from RefreshDpi, so an x of 1.25 gives 16 * 1.25 = 20.
                if (awu.UseSystemShadow == false)
                {
                    float x, y;
                    DpiEx.RefreshDpi(sender as Control, out x, out y);
                    awu.Shadow.Thickness = Convert.ToInt32(16 * x);
                    awu.Shadow.CornerRadiusAdjust = (ArcRadiusF)new ArcRadius(12);
                }
                awu._btTopFrameConvert.Checked = true;
                //顶部托盘菜单
                Size iconSize = DpiEx.GetScaledSize(new Size(16, 16));
                // The form icon is converted to a bitmap at the DPI-scaled 16x16 size for the
                // "show main window" item. The Icon is disposed as soon as the item has been
                // created.
                using (Icon icon = new Icon(awu.Icon, iconSize))
                {
                    context.menuItem1 = new ToolStripMenuItem(null, icon.ToBitmap(), delegate(object o, EventArgs eventArgs)
                                                                      {
                                                                          awu.ShowActivate(null, false);
                                                                      }) { DoubleClickEnabled = true };
                }
                // Preferences item. The dialog is centred on the form only when the form is
                // visible and not minimized, and on the screen otherwise.
                context.menuItem2 = new ToolStripMenuItem(null, DpiEx.GetScaledImage(Images.menu_preference, true), delegate(object o, EventArgs eventArgs)
                                                                                  {
                                                                                      //首选项
                                                                                      var fpreferences = new FormPreferences()
                                                                                                         {
                                                                                                             StartPosition = awu.Visible && awu.WindowState != FormWindowState.Minimized
                                                                                                                                  ? FormStartPosition.CenterParent
                                                                                                                                  : FormStartPosition.CenterScreen,
                                                                                                         };
                                                                                      using (fpreferences)
                                                                                      {
                                                                                          // Only OK commits the changes. The app settings are
                                                                                          // assigned and saved before ConvertOutputDir is
                                                                                          // copied into the conversion parameters, and the
                                                                                          // recorder settings are saved separately.
                                                                                          // PreferencesChanged is raised last so its listeners
                                                                                          // see the saved values.
                                                                                          if (fpreferences.ShowDialog(awu) == DialogResult.OK)
                                                                                          {
                                                                                              Program.AppSettings.Assign(fpreferences.Settings);
                                                                                              Program.AppSettings.Save();
                                                                                              ConversionParameter.Instance.OutputDirectory = Program.AppSettings.ConvertOutputDir;
                                                                                              fpreferences.RecorderSettings.Save();

                                                                                              awu.PreferencesChanged?.Invoke(awu, System.EventArgs.Empty);
                                                                                          }
                                                                                      }
                                                                                  });
                context.menuItem3 = new ToolStripMenuItem(null, DpiEx.GetScaledImage(Images.menu_about, true), delegate(object o, EventArgs eventArgs)
                                                                                    {
                                                                                        // About dialog, using the same centring rule as the
                                                                                        // preferences dialog.
                                                                                        var fabout = new FormAbout() { StartPosition = awu.Visible && awu.WindowState != FormWindowState.Minimized ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen };
                                                                                        fabout.ShowDialog(awu);
                                                                                    });
                context.menuItem4 = new ToolStripMenuItem(null, DpiEx.GetScaledImage(Images.close_hover, true), delegate(object o, EventArgs eventArgs)
                                                                                  {
                                                                                      // _forceClose is set before Close so it is already
                                                                                      // true when the closing events run.
                                                                                      awu._forceClose = true;
                                                                                      awu.Close();
                                                                                  });
                // The fourth argument names this item "recording_pause_resume". The Opening
                // handler looks it up by that key to swap its text and icon between pause and
                // resume.
                context.menuItem5 = new ToolStripMenuItem(null, Images.recording_pause.ScaleImage(DpiEx.GetScaledSize(new Size(16, 16))), delegate(object o, EventArgs eventArgs)
                                                                                                                                                             {
                                                                                                                                                                 RecordProcessor.PauseOrResume();
                                                                                                                                                             }, "recording_pause_resume")
            { Tag = KeyTabRecord };
                context.menuItem6 = new ToolStripMenuItem(null, Images.recording_stop.ScaleImage(DpiEx.GetScaledSize(new Size(16, 16))), delegate(object o, EventArgs eventArgs)
                                                                                                                                                    {
                                                                                                                                                        RecordProcessor.StopRecording();
                                                                                                                                                    })
            { Tag = KeyTabRecord };
                context.menuItem7 = new ToolStripMenuItem(null, DpiEx.GetScaledImage(Images.menu_preference, true), delegate(object o, EventArgs eventArgs)
                                                                                                                            {
                                                                                                                                RecordProcessor.ShowOrHideToolbar();
                                                                                                                            })
            { Tag = KeyTabRecord };
                // The menu is added to awu.Components so it is disposed along with the form's
                // components.
                var menu = new ContextMenuStrip(awu.Components)
                {
                    Font = GlobalFonts.Font12
                };
                // Every image given to the menu is already scaled for DPI, so automatic image
                // scaling is turned off for each item as it is added.
                menu.ItemAdded += delegate(object o, ToolStripItemEventArgs eventArgs)
                                  {
                                      eventArgs.Item.ImageScaling = ToolStripItemImageScaling.None;
                                  };
                // Runs each time the tray menu opens. While recording, the pause/resume item shows
                // "resume" with the start icon when paused, and "pause" with the pause icon
                // otherwise. Every KeyTabRecord-tagged item, including the first separator, is
                // then shown or hidden by IsRecording.
                menu.Opening += delegate(object o, CancelEventArgs eventArgs)
                                {
                                    var tss = o as ToolStrip;
                                    if (tss != null)
                                    {
                                        if (RecordProcessor.IsRecording)
                                        {
                                            ToolStripItem btPlayPauseResume = tss.Items["recording_pause_resume"];
                                            if (btPlayPauseResume != null)
                                            {
                                                btPlayPauseResume.Text = RecordProcessor.Paused
                                                                             ? Lang.Get("RecRecordResume")
                                                                             : Lang.Get("pause");
                                                btPlayPauseResume.Image = RecordProcessor.Paused
                                                                              ? Images.recording_start.ScaleImage(new Size(16, 16))
                                                                              : Images.recording_pause.ScaleImage(new Size(16, 16));
                                            }
                                        }
                                        tss.Items.OfType<ToolStripItem>()
                                            .Where(item => KeyTabRecord.Equals(item.Tag))
                                            .ForEach(item => item.Visible = RecordProcessor.IsRecording);
                                    }
                                };
                // Order of the tray menu: the three recording items and their tagged separator
                // first, then show window and preferences, a separator, then about and exit.
                menu.Items.AddRange(new ToolStripItem[]
									{
                                        context.menuItem5,
                                        context.menuItem6,
                                        context.menuItem7,
                                        new ToolStripSeparator {Tag = KeyTabRecord}, 
										context.menuItem1,
										context.menuItem2,
										new ToolStripSeparator(),
										context.menuItem3,
										context.menuItem4, 
									});
                // The tray icon copies the form's icon and title, and TextChanged below keeps the
                // tooltip text in step with the form title.
                awu.NotifyIcon = new NotifyIcon(awu.Components)
                                 {
                                     Visible = true,
                                     Icon = awu.Icon,
                                     Text = awu.Text,
                                     ContextMenuStrip = menu
                                 };
                // Double-clicking the tray icon does the same thing as the "show main window" menu
                // item.
                awu.NotifyIcon.DoubleClick += (o, eventArgs) => awu.ShowActivate(null, false);
                // Under Mono a tray icon still shown when Main returns keeps the process from ending.
                awu.FormClosed += delegate { awu.NotifyIcon.Dispose(); };
                awu.TextChanged += delegate { awu.NotifyIcon.Text = awu.Text; };
                // LoadText is assigned before the language handler can run, because
                // OnLanguageChanged invokes it with no null check. The final call applies the
                // texts for the current language.
                context.LoadText = context.ApplyText;
                Lang.CurrentLanguageChanged += context.OnLanguageChanged;
                context.LoadText();
            }


            /// <summary>
            /// Initialises the common info from the window, app and URL info, and then the
            /// registration. When Register.UseAccount is true, it subscribes to the passport expiry
            /// and message events and shows the account button. Each handler delegate is created
            /// once and kept in its field, so the same instance is used every time it is
            /// subscribed.
            /// </summary>
            internal void axk(object sender, System.EventArgs args)
            {
                // 初始化passport
                CommInfo.Init(GetCommWindowInfo(), GetCommAppInfo(), GetCommUrlInfo());
                Lang.CurrentLanguageChanged += bo.abx ?? (bo.abx = bo.yx.aks);

                Register.Initialize();

                bool showAccount = Register.UseAccount;
                //是否开启passport
                if (showAccount)
                {
                    Passport.Instance.OnPassportAccountWillExpire += awx ?? (awx = OnAccountWillExpire);
                    Passport.Instance.OnPassportMessageAvaliable += awz ?? (awz = OnMessageAvailable);

                    // Making the account button visible changes the control box layout, so a
                    // layout pass and a repaint follow.
                    btAccount.Visible = showAccount;
                    pnlControlBox.PerformLayout();
                    pnlControlBox.Refresh();
                }
            }

            /// <summary>
            /// Passport callback for an account that is about to expire. It records the alert in
            /// showAccountAlert and has the account button shown through pnlControlBox's
            /// InvokeIfRequired, because WinForms controls must be changed on the thread that
            /// created them.
            /// </summary>
            internal void OnAccountWillExpire(Passport a, EventArgs b)
            {
                const string text = "Passport will expire.";
                AnotarLogger.Info(string.Format("Method: 'Void {0}'. " + text, "OnCreateControl()"));

                showAccountAlert = true;

                pnlControlBox.InvokeIfRequired(aww ?? (aww = ShowAccountButton));
            }

            /// <summary>
            /// Shows the account button and lays out and repaints the control box so the new button
            /// appears.
            /// </summary>
            internal void ShowAccountButton()
            {
                btAccount.Visible = true;
                pnlControlBox.PerformLayout();
                pnlControlBox.Refresh();
            }

            /// <summary>
            /// Passport callback for pushed messages. It stores the count in newMessageCount and
            /// shows the message button on the control box's thread.
            /// </summary>
            internal void OnMessageAvailable(Passport o, int count)
            {
                const string text = "Passport pushed message: {0}.";
                AnotarLogger.InfoFormat("Method: 'Void OnCreateControl()'. " + text, count);

                newMessageCount = count;

                pnlControlBox.InvokeIfRequired(showMessageButtonAction ?? (showMessageButtonAction = ShowMessageButton));
            }

            /// <summary>
            /// Shows the message button and relayouts the control box, in the same way as
            /// ShowAccountButton.
            /// </summary>
            internal void ShowMessageButton()
            {
                btMessage.Visible = true;
                pnlControlBox.PerformLayout();
                pnlControlBox.Refresh();
            }

            /// <summary>
            /// Does nothing unless the sender is a Control. Otherwise it refreshes that control on
            /// every language change, runs the profile static initialisation and resets the
            /// watermark. It then starts a one-shot 100 ms timer that defers the update and
            /// registration checks.
            /// </summary>
            internal void axp(object sender, System.EventArgs args)
            {
                var context = new LanguageRefreshScope();
                context.owner = this;

                context.form = sender as Control;
                if (context.form != null)
                {
                    Lang.CurrentLanguageChanged += context.OnLanguageChanged;
                    WUCProfile.StaticInitialize();
                    awu.ResetWatermark();
                    // AutoReset false makes the timer fire once. SynchronizingObject makes Elapsed
                    // run on the control's thread, which OnStartupTimerElapsed relies on for
                    // FromCurrentSynchronizationContext.
                    new Timer { Interval = 100, AutoReset = false, Enabled = true, SynchronizingObject = context.form }.Elapsed += axb ?? (axb = OnStartupTimerElapsed);
                }
            }

            /// <summary>
            /// Disposes the one-shot timer that raised the event, then queues the silent update
            /// check and CheckRegistration as tasks. The current synchronization context is the
            /// form's UI context here, so both tasks run on the UI thread after this handler
            /// returns, in the order they are queued.
            /// </summary>
            internal void OnStartupTimerElapsed(object o, ElapsedEventArgs eventArgs)
            {
                using (var timer = o as Timer)
                {
                    if (timer != null)
                    {
                        Task.Factory.StartNew(() => Updater.CheckSilent(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

                        //注册是否完成
                        Task.Factory.StartNew(axa ?? (axa = CheckRegistration), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
            }

            /// <summary>
            /// Runs the registration check against awu. When the licence is not public, it puts a
            /// cart button on the control box that opens the order page, and arranges for its
            /// tooltip to be set when the form loads.
            /// </summary>
            internal void CheckRegistration()
            {
                Register.Check(awu);
                // 注册是否完成
                if (!Register.IsPublicLicense)
                {
                    //购买按钮
                    var buyContext = new BuyButtonScope();
                    buyContext.owner = this;
                    // The width is 28 pixels scaled for the X DPI, and the button is docked right
                    // inside its cell.
                    buyContext.btBuy = new WImageButton
                       {
                           Width = DpiEx.GetScaledValue(28, DpiEx.ScaleXY.X),
                           Dock = DockStyle.Right,
                           NormalImage = Images.cart_normal,
                           DownImage = Images.cart_down,
                           HoverImage = Images.cart_hover,
                       };
                    buyContext.btBuy.Click += (s, e) => Global.OrderPage.OpenUrl();
                    // Any control named "button_purchase" is removed first. The new button then
                    // goes into column 0, row 0 of the control box.
                    pnlControlBox.Controls.RemoveByKey("button_purchase");
                    pnlControlBox.Controls.Add(buyContext.btBuy, 0, 0);

                    // ToolTip
                    buyContext.LoadText = buyContext.ApplyToolTip;
                    // The tooltip text and the language subscription are set up on awu.Load
                    // through BuyButtonScope.OnFormLoad.
                    awu.Load += buyContext.OnFormLoad;
                }
            }

            /// <summary>
            /// Size-change handler. It resets the maximise button images and sets the player margin
            /// by window state: no margin normally, and a 2-pixel right margin when maximized.
            /// </summary>
            internal void OnFormSizeChanged(object sender, System.EventArgs args)
            {
                awu.WindowState = awu.WindowState;
                if (awu.WindowState == FormWindowState.Maximized)
                {
                    btMax.NormalImage = Images.max_normal;
                    btMax.DownImage = Images.max_down;
                    btMax.HoverImage = Images.max_hover;
                }
                else
                {
                    btMax.NormalImage = Images.max_normal;
                    btMax.DownImage = Images.max_down;
                    btMax.HoverImage = Images.max_hover;
                }
                if (awu.WindowState != FormWindowState.Maximized)
                {
                    awu._player.Margin = Padding.Empty;
                }
                else
                {
                    awu._player.Margin = new Padding(0, 0, 2, 0);
                }
            }
        }

        #region Nested type: TrayMenuScope

        /// <summary>
        /// Holds the tray menu items and the owner so that ApplyText can set captions on items
        /// created in SetUpTrayAndTexts.
        /// </summary>
        private sealed class TrayMenuScope
        {
            public ToolStripMenuItem menuItem1;
            public ToolStripMenuItem menuItem2;
            public ToolStripMenuItem menuItem3;
            public ToolStripMenuItem menuItem4;
            public ToolStripMenuItem menuItem5;
            public ToolStripMenuItem menuItem6;
            public ToolStripMenuItem menuItem7;
            /// <summary>
            /// Set to ApplyText before the first call. OnLanguageChanged invokes it directly.
            /// </summary>
            public Action LoadText;
            public FormMain.StartupHandlers owner;

            public TrayMenuScope()
            {
            }

            /// <summary>
            /// Sets the window title from the common app name, then the top tab captions, tray item
            /// captions and control box tooltips. The convert, download, record and MV pages reload
            /// their own texts only when their top-frame button is enabled.
            /// </summary>
            internal void ApplyText()
            {
                string appName = Global.CommInfo.Name;
                owner.awu.Text = appName;
                // Top
                owner.awu._btTopFrameConvert.Text = Lang.Get("tab_convert");
                // NotifyIcon
                menuItem1.Text = Lang.Get("show_main_window");
                menuItem2.Text = Lang.Get("preferences") + "...";
                menuItem3.Text = Lang.Get("about") + "...";
                menuItem4.Text = Lang.Get("exit");
                // ToolTip
                owner.awu.ToolTip.SetToolTip(owner.btAccount, Lang.Get("tip_menu_account"));
                owner.awu.ToolTip.SetToolTip(owner.btMessage, Lang.Get("tip_menu_message"));
                owner.awu.ToolTip.SetToolTip(owner.btMenu, Lang.Get("settings"));
                owner.awu.ToolTip.SetToolTip(owner.btMin, Lang.Get("main_tip_min"));
                owner.awu.ToolTip.SetToolTip(owner.btClose, Lang.Get("main_tip_close"));
                if (owner.awu._btTopFrameConvert.Enabled)
                {
                    owner.awu.LoadTextConvert();
                }
                owner.awu._btTopFrameDownload.Text = Lang.Get("tab_download");
                owner.awu._btTopFrameRecord.Text = Lang.Get("tab_record");
                owner.awu._btTopFrameMV.Text = Lang.Get("tab_mv");
                // tray tsmi
                menuItem5.Text = Lang.Get("recording_pause_resume");
                menuItem6.Text = Lang.Get("RecOptionsHotkeyStopRecording");
                menuItem7.Text = Lang.Get("RecOptionsHotkeyShowRecToolbar");

                if (owner.awu._btTopFrameDownload.Enabled)
                    owner.awu.LoadTextDownload();
                if (owner.awu._btTopFrameRecord.Enabled)
                    owner.awu.LoadTextRecord();
                if (owner.awu._btTopFrameMV.Enabled)
                    owner.awu.LoadTextMv();
            }

            /// <summary>
            /// Language-change handler. It reapplies all tray and title texts through LoadText.
            /// </summary>
            internal void OnLanguageChanged(object _s, System.EventArgs _a)
            {
                LoadText();
            }
        }

        #endregion
        #region Nested type: LanguageRefreshScope

        /// <summary>
        /// Holds the control that SetUpTrayAndTexts' companion handler axp received, so it can be
        /// repainted when the language changes.
        /// </summary>
        private sealed class LanguageRefreshScope
        {
            public Control form;
            public FormMain.StartupHandlers owner;

            public LanguageRefreshScope()
            {
            }

            /// <summary>
            /// The refresh goes through InvokeIfRequired, so a language change raised off the UI
            /// thread still repaints on the control's thread.
            /// </summary>
            internal void OnLanguageChanged(object o, EventArgs eventArgs)
            {
                form.InvokeIfRequired(new Action(form.Refresh));
            }
        }

        #endregion
        #region Nested type: BuyButtonScope

        /// <summary>
        /// Holds the purchase button created by CheckRegistration, along with the tooltip loader
        /// and the cached language handler.
        /// </summary>
        private sealed class BuyButtonScope
        {
            public WImageButton btBuy;
            public Action LoadText;
            public FormMain.StartupHandlers owner;
            /// <summary>
            /// Created on first use in OnFormLoad and reused on any later load.
            /// </summary>
            public Lang.CurrentLanguageChangedEventHandler languageChangedHandler;

            public BuyButtonScope()
            {
            }

            internal void ApplyToolTip()
            {
                owner.awu.ToolTip.SetToolTip(btBuy, Lang.Get("button_purchase"));
            }

            /// <summary>
            /// Subscribes to language changes and then applies the purchase tooltip. LoadText must
            /// already be set, as CheckRegistration does before it hooks Load.
            /// </summary>
            internal void OnFormLoad(object ss, System.EventArgs aa)
            {
                Lang.CurrentLanguageChanged += languageChangedHandler ?? (languageChangedHandler = OnLanguageChanged);
                LoadText();
            }

            internal void OnLanguageChanged(object _s, System.EventArgs _a)
            {
                LoadText();
            }
        }

        #endregion
        #region Nested type: RecordPageHandlers

        private sealed partial class RecordPageHandlers
        {
            /// <summary>
            /// Re-entrancy guard: true while a region is being selected, so a second region request
            /// is ignored until the first one ends.
            /// </summary>
            public bool selectingScreenRegion;
            /// <summary>
            /// Receives each fully prepared record from the Start methods: its type, options and
            /// output file are already set.
            /// </summary>
            public Action<IRecord> DoRecord;
            public Action RecordRegion;
            /// <summary>
            /// Invoked with the screen's DeviceName by each screen menu item.
            /// </summary>
            public Action<string> RecordFullscreen;
            /// <summary>
            /// Invoked by a preset-size item with the size stored in its Tag.
            /// </summary>
            public Action<Size> RecordAroundMouse;
            public Action RecordWebcam;
            public Action RecordAudio;
            public WImageDataGridView dataGridView;
            public Action RemoveSelectedItems;
            public Action RenameSelectedItem;
            public Action SetButtons;
            public long refreshIconTick;
            public Action<FormMain.StartButtonStatus> SetStartButtonStatus;
            public Timer timerRefreshIcon;
            public UCDropDownButton dropDownAudio;
            public Rec.onStartEventHandler OnRecStart;
            public Rec.onRecordingEventHandler OnRecRecording;
            public Rec.onErrorEventHandler OnRecError;
            public Rec.onPausedEventHandler OnRecPaused;
            public Rec.onResumeEventHandler OnRecResumed;
            public Rec.onStoppingEventHandler OnRecStopping;
            public Rec.onStoppedEventHandler OnRecStopped;
            public Rec.onProcessingEventHandler OnRecProcessing;
            public Rec.onCompletedEventHandler OnRecCompleted;
            public EventHandler webcamRecordFormOnRecordStarted;
            public KeyEventHandler onHotKey;
            public ToolStripMenuItem toolStripMenuItemRecord1;
            public ToolStripMenuItem toolStripMenuItemRecord2;
            public ToolStripMenuItem toolStripMenuItemRecord3;
            public ToolStripMenuItem toolStripMenuItemRecord4;
            public ToolStripMenuItem toolStripMenuItemRecord5;
            public ToolStripMenuItem toolStripMenuItemAudio1;
            public ToolStripMenuItem toolStripMenuItemAudio2;
            public ToolStripMenuItem toolStripMenuItemAudio3;
            public ToolStripMenuItem toolStripMenuItemAudio4;
            public Action LoadText;
            public FormMain form;
			public Func<System.Windows.Forms.Screen, int, System.Windows.Forms.ToolStripItem> screenMenuItemSelector;
			public EventHandler presetSizeClickHandler;
			public EventHandler audioFormatClickHandler;
			public Action updateColumnHeadersAction;
			public EventHandler removeSelectedClickHandler;
			public EventHandler renameClickHandler;
			public Action applyRecordStartedAction;
			public Action applyRecordStoppedAction;
			public Action applyRecordPausedAction;
			public Action aze;
			public Action azf;
			public Action<Keys> azg;
			public Lang.CurrentLanguageChangedEventHandler azh;

			public RecordPageHandlers()
			{
			}

			/// <summary>
			/// Does nothing while a selection is already open or a recording is running. Otherwise
			/// it creates and pre-records a region record and lets the user select a region. A zero
			/// width or height counts as cancelled: the main window is restored if the record asks
			/// for that, and nothing is recorded. The guard is cleared in finally, so an exception
			/// from the selection does not block later requests.
			/// </summary>
			internal void StartRegionRecord()
			{
			    if (!selectingScreenRegion)
			    {
			        selectingScreenRegion = true;
			        try
			        {
			            if (!RecordProcessor.IsRecording)
			            {
			                IRecord record = RecordFactory.CreateRecord(enumRecType.Region);
			                RecordProcessor.PreRecording(record);
			                Rectangle region = SelectRegionHelper.SelectScreenRegion();
			                if (region.Width == 0 || region.Height == 0)
			                {
			                    if (record.ResotoreInterface)
			                    {
			                        form.ShowActivate(null, true);
			                    }
			                }
			                else
			                {
			                    record.RecOptions.RecordRect = region;
			                    record.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName();
			                    DoRecord(record);
			                }
			            }
			        }
			        finally
			        {
			            selectingScreenRegion = false;
			        }
			    }
			}

			/// <summary>
			/// Records the whole screen given by screenDevice. The device name is stored on the
			/// record before the output name is chosen and the record is handed to DoRecord. It
			/// does nothing while a recording is running.
			/// </summary>
			internal void StartFullscreenRecord(string screenDevice)
			{
			    if (!RecordProcessor.IsRecording)
			    {
			        IRecord record = RecordFactory.CreateRecord(enumRecType.FullScreen);
			        RecordProcessor.PreRecording(record);
			        record.ScreenDevice = screenDevice;
			        record.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName();
			        DoRecord(record);
			    }
			}

			/// <summary>
			/// Needs a positive width and height and no running recording. The rectangle starts at
			/// Point.Empty and only carries the size, so 640x480 becomes {0,0,640,480}.
			/// </summary>
			internal void StartAroundMouseRecord(Size size)
			{
			    if (!RecordProcessor.IsRecording && size.Width > 0 && size.Height > 0)
			    {
			        IRecord record = RecordFactory.CreateRecord(enumRecType.AroundMouse);
			        RecordProcessor.PreRecording(record);
			        record.RecOptions.RecordRect = new Rectangle(Point.Empty, size);
			        record.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName();
			        DoRecord(record);
			    }
			}

			/// <summary>
			/// Runs only when no recording is active and the audio input setting is not its zero
			/// value. The output file name is built from the chosen audio format.
			/// </summary>
			internal void StartAudioRecord()
			{
			    if (!RecordProcessor.IsRecording && (int)RecordEnv.UsingAudioInput != 0)
			    {
			        IRecord record = RecordFactory.CreateRecord(enumRecType.Audio);
			        record.RecOptions.AudioFormat = RecordEnv.UsingAudioFormat;
			        record.RecOptions.OutputFile = RecordProcessor.GetDefaultOutputFileName(fileFormat: record.RecOptions.AudioFormat);
			        DoRecord(record);
			    }
			}

			internal void OnRecordRegionClick(object sender, EventArgs args)
			{
				RecordRegion();
			}

			internal ToolStripItem[] CreateScreenMenuItems()
			{
				// Builds one checkable item for each screen. Its caption is the "Screen" text, the
				// 1-based index, and the primary label in parentheses for the primary screen: the
				// second screen, if it is primary, shows index 2 followed by that label. The item
				// is checked when its device name matches the last record's screen device,
				// ignoring case. With no last record or no stored device, the primary screen is
				// checked.
				return Screen.AllScreens.Select((screen, i) => (ToolStripItem)new ToolStripMenuItem(string.Format("{0}{1}{2}", Lang.Get("Screen"), i + 1, screen.Primary ? ('(' + Lang.Get("PrimaryScreen") + ')') : string.Empty), null, delegate(object sender, EventArgs args)
				{
				    var item = sender as ToolStripMenuItem;
				    if (item != null)
				    {
				        // Clicking a screen item checks it and unchecks its siblings, like a radio
				        // group, then starts a fullscreen recording on that screen.
				        item.Owner.Items.OfType<ToolStripMenuItem>().ForEach(menuItem => menuItem.Checked = menuItem == item);
				        RecordFullscreen.Invoke(screen.DeviceName);
				    }
				}) { Checked = form.LastRecord != null && !string.IsNullOrEmpty(form.LastRecord.ScreenDevice) ? string.Equals(form.LastRecord.ScreenDevice, screen.DeviceName, StringComparison.OrdinalIgnoreCase) : screen.Primary }).ToArray();
			}

			/// <summary>
			/// Builds the same per-screen item as the projection in CreateScreenMenuItems, for use as
			/// screenMenuItemSelector; the two must be kept in step.
			/// </summary>
			internal ToolStripItem CreateScreenMenuItem(Screen screen, int i)
			{
				return new ToolStripMenuItem(string.Format("{0}{1}{2}", Lang.Get("Screen"), i + 1, screen.Primary ? ('(' + Lang.Get("PrimaryScreen") + ')') : string.Empty), null, delegate(object sender, EventArgs args)
				{
					var item = sender as ToolStripMenuItem;
					if (item != null)
					{
						item.Owner.Items.OfType<ToolStripMenuItem>().ForEach(menuItem => menuItem.Checked = menuItem == item);
						RecordFullscreen.Invoke(screen.DeviceName);
					}
				}) { Checked = form.LastRecord != null && !string.IsNullOrEmpty(form.LastRecord.ScreenDevice) ? string.Equals(form.LastRecord.ScreenDevice, screen.DeviceName, StringComparison.OrdinalIgnoreCase) : screen.Primary };
			}

			internal ToolStripItem CreatePresetSizeMenuItem(string s)
			{
				// The item's Tag holds the preset size parsed from its caption by
				// RecordEnv.GetPresetRegionSize. One click handler is created and shared by every
				// preset item.
				return new ToolStripMenuItem(s, null, presetSizeClickHandler ?? (presetSizeClickHandler = OnPresetSizeClick)) { Tag = RecordEnv.GetPresetRegionSize(s) };
			}

			/// <summary>
			/// Checks the clicked preset and unchecks the others. It then reads the size from the
			/// Tag, which becomes Size.Empty if the Tag is not a Size, and starts an around-mouse
			/// recording only for a non-empty size. Any exception is logged with the item text and
			/// is not rethrown.
			/// </summary>
			internal void OnPresetSizeClick(object sender, EventArgs args)
			{
				var item = sender as ToolStripMenuItem;
				if (item != null)
				{
					item.Owner.Items.OfType<ToolStripMenuItem>().ForEach(menuItem => menuItem.Checked = menuItem == item);
					try
					{
					    Size size;
						size = item.Tag as Nullable<Size> ?? Size.Empty;
						if (!size.IsEmpty)
						{
							RecordAroundMouse(size);
						}
					}
					catch (Exception e)
					{
						const string text = "{0}, {1}, {2}";
						AnotarLogger.ErrorFormat("Method: 'Control CreatePageMainFormRecord()'. " + text, "FormMain", "CreatePageMainFormRecord.Top", string.Format("Error in getting tsmi size from tag, {0}, {1}", item.Text, e.Message));
					}
				}
			}

			/// <summary>
			/// Click handler for the webcam item. It defers to the RecordWebcam delegate.
			/// </summary>
			internal void OnRecordWebcamClick(object sender, EventArgs args)
			{
				RecordWebcam();
			}


		}

        #endregion
    }
}
