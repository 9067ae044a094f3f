/*
 * Builds the main window's whole interface when its control is created: a two-row layout whose top
 * row is a custom-painted title bar and whose bottom row holds a headerless tab control with the
 * convert, download, record and MV pages. The title bar carries four tab buttons and a control box
 * (account, message, menu, minimize, maximize, close). Each tab button is two-way bound to the tab
 * control's SelectedIndex, and the maximize box is bound to WindowState. It also subscribes the
 * form's Load, Shown, SizeChanged, FormClosing and FormClosed handlers. A 300 ms timer keeps the
 * title bar repainted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.Passport;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Component.ConfigFile;
using static Zenvitor.VideoConverter.Component.ConfigFile.Register;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.SubForm;
using Microsoft.Win32;

namespace Zenvitor.VideoConverter
{
    internal partial class FormMain : WControl.WFormPlayerBase
    {
        /// <summary>
        /// Runs once, when the form's handle-backed control is first created. Every control and
        /// handler below is set up here before base.OnCreateControl is called at the end.
        /// </summary>
        protected override void OnCreateControl()
        {


            // Layout is suspended while dozens of controls are added, so each addition doesn't
            // trigger its own layout pass. The matching ResumeLayout comes just before the base
            // call at the end.
            this.SuspendLayout();


            // Outer grid: row 0 has a fixed height of TopFrameHeight pixels for the title bar, and
            // row 1 takes 100% of whatever height is left.
            var tableLayoutPanel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
            };
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, TopFrameHeight));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            // The background surfaces (this grid, the title panel, the tab row, the control box,
            // the middle panel and the tab control) all route MouseDown and MouseMove to the same
            // two form handlers. Those handlers therefore see presses anywhere on the chrome, not
            // only on the form itself.
            tableLayoutPanel.MouseDown += OnMouseDownHandler;
            tableLayoutPanel.MouseMove += OnMouseMoveHandler;
            Controls.Add(tableLayoutPanel);


            // The large initial size gives the panel a usable ClientRectangle and Width before
            // docking resizes it. The children placed below take their bounds from it, and their
            // anchors keep those edge offsets as the panel is resized.
            var panelTopFrame = new WImagePanel
            {
                Dock = DockStyle.Fill,
                Size = new Size(1000, 1000),
                BackColor = Color.FromArgb(72, 84, 100),
            };
            panelTopFrame.MouseDown += OnMouseDownHandler;
            panelTopFrame.MouseMove += OnMouseMoveHandler;
            // Paints the title bar on every refresh. The logo is drawn at (16,18), then the form's
            // Text with the brand word removed is drawn in white to the logo's right.
            panelTopFrame.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.ScaleTransform(sender as Control);
                g.DrawImageUnscaled(Images.logo, 16, 18);
                // Passing null to Replace removes every occurrence of the word. Trim then drops
                // the spaces left around it.
                var text = Text.Replace("Zenvitor", null).Trim();
                var currentLanguageName = Lang.CurrentLanguageName;
                switch (currentLanguageName)
                {
                    // In both Chinese UIs the title is drawn one character at a time on a fixed 28
                    // px pitch. For example, the third character (i = 2) lands at x = 56, measured
                    // from the translated origin (50,32).
                    case "ChineseSimplified":
                    case "ChineseTraditional":
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        g.TranslateTransform(50f, 32f);
                        text.ForEach((c, i) => g.DrawString(Convert.ToString(c), GlobalFonts.Font16BoldFixed,
                            Brushes.White, new PointF(i * 28, 0f)));
                        break;
                    default:
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        g.TranslateTransform(51f, 30f);
                        var sizeF = g.MeasureString(text, GlobalFonts.Font17BoldFixed);
                        // Latin titles are squeezed horizontally to at most 230 px. For example, a
                        // 300 px measurement gives an x-scale of 230/300 ≈ 0.77, and the height is
                        // left unchanged.
                        if (sizeF.Width > 230f)
                        {
                            g.ScaleTransform(230f / sizeF.Width, 1f);
                        }

                        g.DrawString(text, GlobalFonts.Font17BoldFixed, Brushes.White, PointF.Empty);
                        break;
                }

                // Undoes the scale and translations applied above, so anything painted later on
                // this Graphics starts from the untransformed origin.
                g.ResetTransform();
            };

            // Because SynchronizingObject is the panel, Elapsed is marshalled onto the panel's UI
            // thread. That lets the handler touch controls directly.
            _timerRefresh = new System.Timers.Timer
            {
                Interval = 300.0,
                Enabled = true,
                SynchronizingObject = panelTopFrame,
            };
            // On each tick, a visible logo-ad form is repositioned and the title repaint is
            // skipped for that tick. Otherwise the title bar is force-repainted synchronously by
            // Refresh.
            _timerRefresh.Elapsed += ((sender, args) =>
            {
                if (_formLogoAd != null && _formLogoAd.Visible)
                {
                    _formLogoAd.SuspendLayout();
                    _formLogoAd.RefreshLocation();
                    _formLogoAd.ResumeLayout();
                    return;
                }

                panelTopFrame.Refresh();
            });
            var clientRectangle = panelTopFrame.ClientRectangle;
            // Tab-button row, inset from the title panel. It starts 296 px from the left and 12 px
            // from the top, and ends 208 px from the right edge. With the initial 1000 px width,
            // it spans x = 296..792. Four AutoSize columns hold the buttons, and a final 100%
            // column absorbs the spare width so the buttons pack to the left.
            var tableLayoutPanel3 = new WImageTableLayoutPanel
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Bounds = Rectangle.FromLTRB(clientRectangle.Left + 296, clientRectangle.Top + 12,
                    clientRectangle.Right - 208, clientRectangle.Bottom),
                ColumnCount = 5,
            };
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel3.MouseDown += OnMouseDownHandler;
            tableLayoutPanel3.MouseMove += OnMouseMoveHandler;
            // The disabled look comes from the same icon passed through AlphaImage with 127, so
            // the two images always match. A button shows its disabled image when its page fails
            // to build (see the try blocks near the end).
            _btTopFrameConvert = new WControl.WImageRadioButtonMainTab
            {
                NormalImage = Images.icon_convert,
                DisableImage = ImageExt.AlphaImage(Images.icon_convert, 127, false),
            };

            // The column order 0..3 (Convert, Download, Record, MV) matches the tab page order and
            // the SelectedIndex values used by the bindings below.
            tableLayoutPanel3.Controls.Add(_btTopFrameConvert, 0, 0);
            _btTopFrameDownload = new WControl.WImageRadioButtonMainTab
            {
                NormalImage = Images.download_icon,

                DisableImage = ImageExt.AlphaImage(Images.download_icon, 127, false),
            };

            tableLayoutPanel3.Controls.Add(_btTopFrameDownload, 1, 0);
            _btTopFrameRecord = new WControl.WImageRadioButtonMainTab
            {
                NormalImage = Images.recording_icon,
                DisableImage = ImageExt.AlphaImage(Images.recording_icon, 127, false),
            };

            tableLayoutPanel3.Controls.Add(_btTopFrameRecord, 2, 0);
            _btTopFrameMV = new WControl.WImageRadioButtonMainTab
            {
                NormalImage = Images.mv_icon,
                DisableImage = ImageExt.AlphaImage(Images.mv_icon, 127, false),
            };

            tableLayoutPanel3.Controls.Add(_btTopFrameMV, 3, 0);
            // Control box pinned to the top-right corner with a 2 px margin. With the initial 1000
            // px width, x = 1000 − 196 − 2 = 802, so its right edge sits at 998. Column 0 is a
            // 100% filler, and the six AutoSize columns hold the buttons.
            var pnlControlBox = new WImageTableLayoutPanel
            {
                Bounds = new Rectangle(panelTopFrame.Width - 196 - 2, 2, 196, 28),
                Anchor = (AnchorStyles.Top | AnchorStyles.Right),

                ColumnCount = 7,
            };
            pnlControlBox.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            pnlControlBox.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            pnlControlBox.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            pnlControlBox.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            pnlControlBox.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            pnlControlBox.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            pnlControlBox.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            pnlControlBox.MouseDown += OnMouseDownHandler;
            pnlControlBox.MouseMove += OnMouseMoveHandler;
            // This empty named control is added first, so it takes the filler column 0. The six
            // buttons added later fill columns 1..6.
            pnlControlBox.Controls.Add(new Control { Name = "button_purchase" });

            // One alert brush is shared by the account and message Paint handlers. Both handlers
            // read the same captured showAccountAlert flag.
            var brushAlert = new SolidBrush(Color.FromArgb(243, 100, 100));
            var showAccountAlert = false;
            // The account button starts hidden. Within this method, it becomes visible only in the
            // CurrentLanguageChanged handler, and only when the build isn't an enterprise one.
            var btAccount = new WImageButton
            {
                Width = 28,
                Visible = false,
                Dock = DockStyle.Fill,
                NormalImage = Images.top_menu_account_normal,
                DownImage = Images.top_menu_account_down,
                HoverImage = Images.top_menu_account_hover,
            };

            // A half-transparent black shadow mask is applied while the passport account UI runs.
            // The finally block clears the mask even if DisplayPassportAccount throws.
            btAccount.Click += ((sender, args) =>
            {
                try
                {
                    ShadowMaskColor = Color.FromArgb(127, Color.Black);
                    Passport.Instance.DisplayPassportAccount();
                }
                finally
                {
                    ShadowMaskColor = Color.Empty;
                }
            });
            btAccount.Paint += ((sender, e) =>
            {
                if (!showAccountAlert)
                {
                    return;
                }

                var s = sender as Control;
                // The unqualified Visible here is the form's, not the button's. The dot is skipped
                // while the form itself is hidden.
                if (s == null || !Visible)
                {
                    return;
                }

                // Draws a 3×3 dot near the top-right corner. For the 28 px wide button, it spans x
                // = 23..26 and y = 2..5.
                e.Graphics.FillEllipse(brushAlert, s.Width - 5, 2, 3, 3);
            });
            var newMessageCount = 0;
            var btMessage = new WImageButton
            {
                Width = 28,
                Visible = false,
                Dock = DockStyle.Fill,
                NormalImage = Images.top_menu_message_normal,
                DownImage = Images.top_menu_message_down,
                HoverImage = Images.top_menu_message_hover,
            };

            btMessage.Click += ((sender, args) =>
            {
                try
                {
                    ShadowMaskColor = Color.FromArgb(127, Color.Black);
                    Passport.Instance.DisplayPassportMessage();
                }
                finally
                {
                    ShadowMaskColor = Color.Empty;
                }
            });

            btMessage.Paint += ((sender, e) =>
            {
                if (!showAccountAlert)
                {
                    return;
                }

                var control = sender as Control;
                if (control == null || !Visible)
                {
                    return;
                }

                e.Graphics.FillEllipse(brushAlert, control.Width - 5, 2, 3, 3);
            });
            var btMenu = new WImageButton
            {
                Width = 28,
                Dock = DockStyle.Fill,
                NormalImage = Images.menu_normal,
                DownImage = Images.menu_down,
                HoverImage = Images.menu_hover,
            };

            // The menu is rebuilt from scratch on every MouseUp. Its texts and images therefore
            // always reflect the current language and settings.
            btMenu.MouseUp += ((sender, args) =>
            {
                // The language submenu starts with a single separator so it has children and can
                // open. Its real items are filled in each time it opens.
                var toolStripMenuItem = new ToolStripMenuItem(Lang.Get("language", false))
                {
                    DropDownItems =
                {
                    new ToolStripSeparator(),
                },
                };
                // On every opening, the submenu is replaced with one item per entry in
                // Lang.LangInfos. The current language is checked using a case-insensitive name
                // comparison, and clicking an item sets Lang.CurrentLanguageName.
                toolStripMenuItem.DropDownOpening += ((o, eventArgs) =>
                {
                    ((ToolStripMenuItem)o).DropDownItems.Clear();
                    ((ToolStripMenuItem)o).DropDownItems.AddRange(
                        Lang.LangInfos.Select(delegate (LangInfo info)
                        {
                            return new ToolStripMenuItem(info.DisplayName, info.Image.GetScaledImage(true),
                                delegate (object sender1, EventArgs args1)
                                {
                                    Lang.CurrentLanguageName = info.LanguageName;
                                })
                            {
                                ImageScaling = ToolStripItemImageScaling.None,
                                Checked = string.Equals(info.LanguageName, Lang.CurrentLanguageName,
                                    StringComparison.OrdinalIgnoreCase)
                            };
                        }).ToArray<ToolStripItem>()
                    );
                });
                // Passing Components places the strip in the form's component container, so it is
                // disposed along with that container.
                var contextMenuStrip = new ContextMenuStrip(Components)
                {
                    Font = GlobalFonts.Font12Fixed,
                };
                // Once the strip's handle exists, its font is rebuilt at Size × num, where num is
                // the first factor from DpiEx.RefreshDpi. Family, style, unit and charset are
                // kept. For example, a 12 pt font with a factor of 1.5 becomes 18 pt.
                contextMenuStrip.HandleCreated += ((o, eventArgs) =>
                {
                    if (!(o is ContextMenuStrip contextMenuStrip2))
                    {
                        return;
                    }

                    DpiEx.RefreshDpi(contextMenuStrip2, out float num, out float _);
                    contextMenuStrip2.Font = new Font(contextMenuStrip2.Font.FontFamily, contextMenuStrip2.Font.Size * num, contextMenuStrip2.Font.Style, contextMenuStrip2.Font.Unit, contextMenuStrip2.Font.GdiCharSet);
                });
                // The top-level item images are already scaled by GetScaledImage, so automatic
                // scaling is turned off to draw them at their own size. The language items set
                // this themselves.
                contextMenuStrip.ItemAdded += ((o, eventArgs) => eventArgs.Item.ImageScaling = ToolStripItemImageScaling.None);
                contextMenuStrip.Items.AddRange(new ToolStripItem[]
                {
                    new ToolStripMenuItem(Lang.Get("settings", false) + "...", Images.menu_preference.GetScaledImage(true), delegate (object o, EventArgs eventArgs)
                    {
                        // Settings are applied only when the dialog returns OK. The app settings
                        // are copied and saved, the conversion output directory is updated from
                        // them, the recorder settings are saved, and PreferencesChanged is raised.
                        // Cancelling leaves everything untouched.
                        using (FormPreferences formPreferences = new FormPreferences())
                        {
                            if (formPreferences.ShowDialog(this) == DialogResult.OK)
                            {
                                Program.AppSettings.Assign(formPreferences.Settings);
                                Program.AppSettings.Save();
                                ConversionParameter.Instance.OutputDirectory = Program.AppSettings.ConvertOutputDir;
                                formPreferences.RecorderSettings.Save();
                                // The handler is copied to a local first, so a subscriber removed
                                // between the null check and the call can't cause a null
                                // invocation.
                                EventHandler preferencesChanged = PreferencesChanged;
                                if (preferencesChanged != null)
                                {
                                    preferencesChanged(this, EventArgs.Empty);
                                }
                            }
                        }
                    }),
                    toolStripMenuItem,
                    new ToolStripSeparator(),
                    new ToolStripMenuItem(Lang.Get("tutorial"), Images.tutorial_normal.GetScaledImage(true), delegate (object o, EventArgs eventArgs)
                    {
                        // Opens the FAQ link, falling back to the support link when the FAQ entry
                        // is null, empty or whitespace. The forum item below follows the same
                        // pattern.
                        StringExt.OpenUrl((!string.IsNullOrWhiteSpace(CommInfo.UrlInfo.FAQ)) ? CommInfo.UrlInfo.FAQ : CommInfo.UrlInfo.Support);
                    }),
                    new ToolStripMenuItem(Lang.GetComm("Forum"), Images.forum_normal.GetScaledImage(true), delegate (object o, EventArgs eventArgs)
                    {
                        StringExt.OpenUrl((!string.IsNullOrWhiteSpace(CommInfo.UrlInfo.Forum)) ? CommInfo.UrlInfo.Forum : CommInfo.UrlInfo.Support);
                    }),
                    new ToolStripMenuItem(Lang.Get("help", false),null, new ToolStripItem[]
                    {
                        new ToolStripMenuItem(Lang.Get("tech_support", false),null, delegate (object o, EventArgs eventArgs)
                        {
                            CommInfo.UrlInfo.Support.OpenUrl();
                        }),
                        new ToolStripMenuItem(Lang.Get("feedback", false),null, delegate (object o, EventArgs eventArgs)
                        {
                            // Collects log files and submits feedback under the shadow mask. Every
                            // collection step swallows its own errors, so SubmitFeedback still
                            // runs when gathering fails.
                            try
                            {
                                ShadowMaskColor = Color.FromArgb(127, Color.Black);
                                try
                                {
                                    try
                                    {
                                        using (WindowsIdentity currentWindows = WindowsIdentity.GetCurrent())
                                        {
                                            // The system Application event log is copied only when
                                            // running as an administrator.
                                            if (currentWindows != null && new WindowsPrincipal(currentWindows)
                                                .IsInRole(WindowsBuiltInRole.Administrator))
                                            {
                                                try
                                                {
                                                    // The copy is tried from both the System folder and
                                                    // the Windows\SysNative path. Under WOW64, SysNative
                                                    // is how a 32-bit process reaches the real 64-bit
                                                    // System32. Each copy has its own try and uses
                                                    // overwrite = true, so when both succeed, the second
                                                    // copy replaces the first.
                                                    File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"Winevt\Logs\Application.evtx"), Path.Combine(Global.LogsDir, "Application.evtx"), true);
                                                }
                                                catch
                                                {
                                                    // ignored
                                                }
                                                try
                                                {
                                                    File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"SysNative\Winevt\Logs\Application.evtx"), Path.Combine(Global.LogsDir, "Application.evtx"), true);
                                                }
                                                catch
                                                {
                                                    // ignored
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // ignored
                                    }
                                    // Every file under both log directories is attached,
                                    // recursively. A directory that doesn't exist is skipped.
                                    if (Directory.Exists(Global.LogsDir))
                                    {
                                        Directory.GetFiles(Global.LogsDir, "*", SearchOption.AllDirectories).ForEach(delegate (string s)
                                        {
                                            Feedback.AddLogFile(s, true);
                                        });
                                    }
                                    if (Directory.Exists(Global.LogDir))
                                    {
                                        Directory.GetFiles(Global.LogDir, "*", SearchOption.AllDirectories).ForEach(delegate (string s)
                                        {
                                            Feedback.AddLogFile(s, true);
                                        });
                                    }
                                    // The three recorder log files are attached by fixed name from
                                    // the app data folder.
                                    Feedback.AddLogFile(Path.Combine(Global.AppDataDir, "rec_log.txt"), true);
                                    Feedback.AddLogFile(Path.Combine(Global.AppDataDir, "rec_video_log.txt"), true);
                                    Feedback.AddLogFile(Path.Combine(Global.AppDataDir, "rec_audio_log.txt"), true);
                                }
                                catch
                                {
                                    // ignored
                                }
                                Feedback.SubmitFeedback();
                            }
                            finally
                            {
                                ShadowMaskColor = Color.Empty;
                            }
                        }),
                    }),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem(Lang.Get("button_register", false) + "...", Images.menu_register.GetScaledImage(true), delegate (object o, EventArgs eventArgs)
                    {
                        // The Name set on this item is what the IndexOfKey lookup below finds when
                        // it hides the item.
                        Register.Show(this);
                    }){Name="button_register"},
                    new ToolStripMenuItem(Lang.Get("check_updates", false), Images.menu_refresh.GetScaledImage(true), delegate (object o, EventArgs eventArgs)
                    {
                        try
                        {
                            ShadowMaskColor = Color.FromArgb(127, Color.Black);
                            Updater.Check();
                        }
                        finally
                        {
                            ShadowMaskColor = Color.Empty;
                        }
                    }),
                    new ToolStripMenuItem(Lang.Get("about", false),null,
                        delegate (object o,EventArgs eventArgs)
                        {
                            new FormAbout().ShowDialog(this);
                        })
                });
                // The whole menu is built before this check. If the sender isn't a Control, the
                // method returns without showing it.
                if (!(sender is Control control2))
                {
                    return;
                }

                // The register item is hidden under a public license or in account mode. The
                // lookup always finds the item because it was added above with that Name.
                if (Register.IsPublicLicense || Register.UseAccount)
                {

                    var index = contextMenuStrip.Items.IndexOfKey("button_register");
                    contextMenuStrip.Items[index].Visible = false;
                }
                // Pops the menu down and to the right from the button's bottom-left corner.
                contextMenuStrip.Show(control2, new Point(0, control2.Height), ToolStripDropDownDirection.BelowRight);
            });
            var btMin = new WImageButton
            {
                Width = 28,
                Dock = DockStyle.Fill,
                NormalImage = Images.min_normal,
                DownImage = Images.min_down,
                HoverImage = Images.min_hover,
            };

            btMin.Click += ((sender, args) => WindowState = FormWindowState.Minimized);
            // A push-style checkbox. The restore images show while it is checked, meaning the form
            // is maximized.
            var btMax = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                Width = 28,
                Dock = DockStyle.Fill,
                NormalImage = Images.max_normal,
                DownImage = Images.max_down,
                HoverImage = Images.max_hover,
                NormalImageChecked = Images.restore_normal,
                DownImageChecked = Images.restore_down,
                HoverImageChecked = Images.restore_hover,
            };
            ToolTip.SetToolTip(btMax, Lang.Get("main_tip_max", false));
            btMax.CheckedChanged += delegate (object sender, EventArgs args)
            {
                ToolTip.SetToolTip((CheckBox)sender, ((CheckBox)sender).Checked
                    ? Lang.Get("main_tip_restore", false)
                    : Lang.Get("main_tip_max", false));
            };
            WindowStateChanged += delegate (object sender, DataChangedEventArgs<FormWindowState, FormWindowState> args)
            {

            };
            // Two-way binding between the checkbox's Checked property and the form's WindowState,
            // so maximizing by any means updates the button.
            var binding =
                btMax.AddDataBinding((WImageCheckBox control) => control.Checked, this,
                    control => control.WindowState, false);
            binding.Format += delegate (object sender, ConvertEventArgs args)
            {
                // In Format, Normal becomes false and Maximized becomes true. A Minimized value is
                // passed through unconverted.
                if ((FormWindowState)args.Value != FormWindowState.Minimized)
                {
                    args.Value = (FormWindowState)args.Value == FormWindowState.Maximized;
                }
            };
            binding.Parse += delegate (object sender, ConvertEventArgs args)
            {
                // In Parse, checking the box maximizes the form and unchecking it restores the
                // Normal state.
                args.Value = (FormWindowState)(Convert.ToBoolean(args.Value) ? FormWindowState.Maximized : FormWindowState.Normal);
            };
            // Runs on every language switch. It shows or hides the account and message buttons,
            // updates their tooltips, and reloads the text of all four pages.
            Lang.CurrentLanguageChanged += delegate (object sender, EventArgs args)
            {
                btAccount.Visible = !Tools.IsEnterprise;
                btMessage.Visible = !Tools.IsEnterprise;
                // The unqualified IsPublicLicense resolves to Register.IsPublicLicense through the
                // using static directive. Under a public license the account button is disabled
                // and its tooltip is removed.
                btAccount.Enabled = !IsPublicLicense;
                if (IsPublicLicense)
                {
                    ToolTip.SetToolTip(btAccount, null);
                }
                else
                {
                    var accountInfo =
                        AccountAccessor.GetAccountInfo("userid", "username", "email", "photo_path", "newMessages", "sex",
                            "photos", "phone", "birthday", "address", "isvip", "enterprise_logo", "company_name",
                            "isadmin");
                    // Otherwise, the tooltip shows the first value stored under the "userid" key
                    // of the account info. When the info or the key is null, the tooltip is set to
                    // null.
                    ToolTip.SetToolTip(btAccount, accountInfo?["userid"]?.ToList()[0]);
                }

                ToolTip.SetToolTip(btMessage, Lang.Get("account_message", false));
                LoadTextConvert();
                LoadTextDownload();
                LoadTextRecord();
                LoadTextMv();
            };
            var btClose = new WImageButton
            {
                Width = 28,
                Dock = DockStyle.Fill,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover,
            };

            btClose.Click += ((sender, args) => Close());
            // Assigning CancelButton makes Esc trigger the close button's click, which calls Close
            // and goes through the FormClosing rules below.
            CancelButton = btClose;
            // The order matters: close must stay last. The SizeChanged handler hides every child
            // except the last one on narrow windows.
            pnlControlBox.Controls.AddRange(new Control[]
            {
                btAccount,
                btMessage,
                btMenu,
                btMin,
                btMax,
                btClose,
            });
            panelTopFrame.Controls.AddRange(new Control[]
            {
                tableLayoutPanel3,
                pnlControlBox
            });
            tableLayoutPanel.Controls.Add(panelTopFrame, 0, 0);
            var panelMiddleFrame = new WImagePanel
            {
                Dock = DockStyle.Fill,
            };
            panelMiddleFrame.MouseDown += OnMouseDownHandler;
            panelMiddleFrame.MouseMove += OnMouseMoveHandler;
            tableLayoutPanel.Controls.Add(panelMiddleFrame, 0, 1);


            var clientRectangle2 = panelMiddleFrame.ClientRectangle;
            // The tab control's header strip and borders are hidden. Fixed mode with ItemSize
            // (0,1) collapses the tab headers, and the bounds overhang the panel by 8 px on the
            // left, right and bottom and by 40 px above. The parent panel clips that overhang.
            var tabMiddleFrame = new WImageTabControl
            {
                Appearance = TabAppearance.FlatButtons,
                ItemSize = new Size(0, 1),
                SizeMode = TabSizeMode.Fixed,
                Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right),

                Bounds = Rectangle.FromLTRB(clientRectangle2.Left - 8, clientRectangle2.Top - 40,
                    clientRectangle2.Right + 8, clientRectangle2.Bottom + 8),
            };
            var tabControl = tabMiddleFrame;
            // One shared handler repaints the title bar, the four tab buttons and the control box.
            // It runs when the form is first shown and whenever the tab control's font changes.
            var eventHandler = new EventHandler(delegate (object o, EventArgs eventArgs)
            {
                panelTopFrame.Refresh();
                _btTopFrameConvert.Invalidate();
                _btTopFrameDownload.Invalidate();
                _btTopFrameRecord.Invalidate();
                _btTopFrameMV.Invalidate();
                pnlControlBox.Invalidate();
            });
            Shown += eventHandler;
            tabControl.FontChanged += eventHandler;
            tabMiddleFrame.MouseDown += OnMouseDownHandler;
            tabMiddleFrame.MouseMove += OnMouseMoveHandler;
            tabMiddleFrame.SelectedIndexChanged += delegate (object sender, EventArgs args)
            {
                ((Control)sender).Invalidate();
            };
            panelMiddleFrame.Controls.Add(tabMiddleFrame);
            // Each page uses the form's BackColor. The AddRange order below fixes the indices:
            // Convert = 0, Download = 1, Record = 2, MV = 3.
            _tabPageConvert = new WImageTabPage(KeyTabConvert)
            {
                BackColor = BackColor,
            };
            _tabPageDownload = new WImageTabPage(KeyTabDownload)
            {
                BackColor = BackColor,
            };
            _tabPageRecord = new WImageTabPage(KeyTabRecord)
            {
                BackColor = BackColor,
            };
            _tabPageMV = new WImageTabPage(KeyTabMV)
            {
                BackColor = BackColor,
            };

            tabMiddleFrame.TabPages.AddRange(new[]
            {
                _tabPageConvert,
                _tabPageDownload,
                _tabPageRecord,
                _tabPageMV,
            });
            // Each tab button is two-way bound to SelectedIndex. In Format, a button is checked
            // only when the index equals its own number. In Parse, checking a button selects that
            // index, while unchecking writes back the current index. For example, clicking
            // Download sets the index to 1, and Convert's resulting uncheck re-writes 1 instead of
            // moving the selection.
            var binding2 = _btTopFrameConvert.AddDataBinding((WControl.WImageRadioButtonMainTab control) => control.Checked,
                tabMiddleFrame, control => control.SelectedIndex, false);
            binding2.Format += ((sender, args) => args.Value = (Convert.ToInt32(args.Value) == 0));
            binding2.Parse +=
                ((sender, args) =>
                    args.Value = (Convert.ToBoolean(args.Value)
                        ? 0
                        : ((TabControl)((Binding)sender).DataSource).SelectedIndex));
            var binding3 = _btTopFrameDownload.AddDataBinding((WControl.WImageRadioButtonMainTab control) => control.Checked,
                tabMiddleFrame, control => control.SelectedIndex, false);
            binding3.Format += ((sender, args) => args.Value = (Convert.ToInt32(args.Value) == 1));
            binding3.Parse +=
                ((sender, args) =>
                    args.Value = (Convert.ToBoolean(args.Value)
                        ? 1
                        : ((TabControl)((Binding)sender).DataSource).SelectedIndex));
            var binding4 = _btTopFrameRecord.AddDataBinding((WControl.WImageRadioButtonMainTab control) => control.Checked,
                tabMiddleFrame, control => control.SelectedIndex, false);
            binding4.Format += ((sender, args) => args.Value = (Convert.ToInt32(args.Value) == 2));
            binding4.Parse +=
                ((sender, args) =>
                    args.Value = (Convert.ToBoolean(args.Value)
                        ? 2
                        : ((TabControl)((Binding)sender).DataSource).SelectedIndex));
            var binding5 = _btTopFrameMV.AddDataBinding((WControl.WImageRadioButtonMainTab control) => control.Checked,
                tabMiddleFrame, control => control.SelectedIndex, false);
            binding5.Format += ((sender, args) => args.Value = (Convert.ToInt32(args.Value) == 3));
            binding5.Parse +=
                ((sender, args) =>
                    args.Value = (Convert.ToBoolean(args.Value)
                        ? 3
                        : ((TabControl)((Binding)sender).DataSource).SelectedIndex));
            // Each page is built in its own try block. If one page fails, the failure is logged
            // under that builder's name and only that page's tab button is disabled; the other
            // pages are still built.
            try
            {
                _tabPageConvert.Controls.Add(CreatePageMainFormConvert());
            }
            catch (Exception ex)
            {
                Log.E(nameof(CreatePageMainFormConvert), ex);
                _btTopFrameConvert.Enabled = false;
            }

            try
            {
                _tabPageDownload.Controls.Add(CreatePageMainFormDownload());
            }
            catch (Exception ex2)
            {
                Log.E(nameof(CreatePageMainFormDownload), ex2);
                _btTopFrameDownload.Enabled = false;
            }
            try
            {
                _tabPageRecord.Controls.Add(CreatePageMainFormRecord());
            }
            catch (Exception ex3)
            {
                Log.E(nameof(CreatePageMainFormRecord), ex3);
                _btTopFrameRecord.Enabled = false;
            }
            try
            {
                _tabPageMV.Controls.Add(CreatePageMainFormMV());
            }
            catch (Exception ex4)
            {
                Log.E(nameof(CreatePageMainFormMV), ex4);
                _btTopFrameMV.Enabled = false;
            }
            // The three Load handlers run in the order they are subscribed. This first one reads
            // USERNAME from the current user's registry when the user is signed in, and shows it
            // as a 1300 ms tooltip under the account button. Any error is swallowed so loading
            // continues.
            Load += delegate (object sender, EventArgs args)
            {
                try
                {
                    if (Passport.Instance.IsSignedIn)
                    {
                        var registerKey = Registry.CurrentUser.OpenSubKey(@"Software\Zenvitor\PassportUser");
                        if (registerKey != null)
                        {
                            var userName = registerKey.GetValue("USERNAME") as string;
                            if (!string.IsNullOrWhiteSpace(userName))
                            {
                                var btn = btAccount;
                                ToolTip.Show(userName, btn, 0, btn.Height, 1300);
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }

            };
            Load += delegate (object sender, EventArgs args)
            {
                if (Program.AppSettings.Hotkeys.Enabled)
                {
                    // Registers the five recording hotkeys (start, stop, pause, mute, toolbar) on
                    // the form's Handle, using the keys from the saved settings. This happens only
                    // when hotkeys are enabled, and FormClosed unregisters them.
                    SettingsHotkeys.SetHotkeys(Handle, new[]
                    {
                        ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingStart),
                        ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingStop),
                        ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingPause),
                        ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingMute),
                        ExpressionExt.ExtractProperty<Func<SettingsHotkeys, Keys>>(hotkeys => hotkeys.RecordingShowHideToolbar),
                    }, Program.AppSettings.Hotkeys);
                }
            };
            Load += delegate (object sender, EventArgs args)
            {
                // In free mode, a warning message box about the software limit is shown when the
                // form loads.
                if (DevFree.Instance.IsFree)
                {
                    ModuleBiz.FocusStaMsgBox(Lang.Get("general_warning"), DevFreeEx.GetDevFreeString("software_limit"), MessageBoxIcon.Asterisk, this);
                }
            };
            Shown += delegate (object sender, EventArgs args)
            {
            };
            // On each resize, a narrow form (Width below 400) hides every control-box child except
            // the last one, and a wider form shows them again. With 7 children, i runs from 2 to 7
            // and touches indices 5 down to 0, leaving only the close button at index 6 untouched.
            SizeChanged += delegate (object sender, EventArgs args)
            {
                _formLogoAd?.RefreshLocation();
                pnlControlBox.SuspendLayout();
                for (var i = 2; i < pnlControlBox.Controls.Count + 1; i++)
                {
                    pnlControlBox.Controls[pnlControlBox.Controls.Count - i].Visible = (Width >= 400);
                }
                pnlControlBox.ResumeLayout();
            };

            // Unless the close is forced, two checks run in order: an optional confirmation dialog
            // first, then close-to-tray. The confirmation can appear even when the form will only
            // be hidden. A forced close skips both checks and sets AppExiting.
            FormClosing += ((sender, args) =>
            {
                if (!_forceClose)
                {
                    if (Program.AppSettings.ConfirmOnClose)
                    {
                        bool? confirmOnClose = false;
                        if (DialogResult.Yes == FormCloseSelector.Show(ref confirmOnClose))
                        {
                            // If the user answers Yes with the "don't ask again" option ticked
                            // (true), ConfirmOnClose becomes false. If the option is false or
                            // null, ConfirmOnClose stays true. Any answer other than Yes cancels
                            // the close.
                            Program.AppSettings.ConfirmOnClose = confirmOnClose != true;
                        }
                        else
                        {
                            args.Cancel = true;
                            return;
                        }
                    }
                    if (Program.AppSettings.CloseToTray)
                    {
                        // With close-to-tray enabled, the close is cancelled and the window is
                        // only hidden, so the application keeps running.
                        args.Cancel = true;
                        Hide();
                        return;
                    }
                }
                else
                {
                    AppExiting = true;
                }
            });
            FormClosed += ((sender, args) =>
            {
                // Unregisters the hotkeys that the Load handler registered on this Handle.
                SettingsHotkeys.ResetHotkeys(this.Handle, true);
                try
                {
                    // Makes sure the conversion output directory exists and saves its full,
                    // normalized path back to the settings. Create does nothing if the directory
                    // already exists. Any failure, such as an invalid path or missing permission,
                    // is swallowed, and the stored value is then left unchanged.
                    var directoryInfo = new DirectoryInfo(ConversionParameter.Instance.OutputDirectory);
                    new FileIOPermission(FileIOPermissionAccess.AllAccess, directoryInfo.FullName).Demand();
                    directoryInfo.Create();
                    Program.AppSettings.ConvertOutputDir = directoryInfo.FullName;
                }
                catch
                {
                }
            });

            // Hands the control box and its six buttons to AttachStartupHandlers once all of them
            // exist and are parented.
            AttachStartupHandlers(pnlControlBox, btAccount, btMessage, btMenu, btMin, btMax, btClose);
            // Layout resumes only after every control has been added. base.OnCreateControl then
            // runs with the completed control tree.
            this.ResumeLayout();
            base.OnCreateControl();
        }
    }
}
