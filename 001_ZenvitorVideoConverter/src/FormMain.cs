/*
 * Builds the conversion page of the main window: a task list on the left, a preview player on the
 * right, profile and output settings with the Convert button below them, and a status bar at the
 * bottom. Files reach the list only through ConvertAddFiles, which is fed by the Add dialog, file
 * drops and a background loop over Program.CommandLines. Each list item added to
 * _panelStartAreaPage raises ControlAdded, which locks the file, appends its task to
 * ConversionParameter.Instance.ConversionTasks and validates it; removing an item undoes each of
 * these. ConversionParameter.Instance.InitializeEvent and ConvertEvent are shared busy markers:
 * each is non-null while a batch is being validated or converted, and most list edits are refused
 * meanwhile. Hover, selection, the context menu and drag reordering of items are driven by global
 * mouse-hook handlers, which are subscribed on Load and removed on FormClosed.
 */
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.Options;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Controls;
using Zenvitor.VideoConverter.Controls.Component.gTrackBar;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Model;
using Zenvitor.VideoConverter.Resources;
using Zenvitor.VideoConverter.SubForm;
using Zenvitor.VideoConverter.WControl;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CheckState = System.Windows.Forms.CheckState;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using Lang = Zenvitor.CommUtilities.Lang;
using ConfigFile = Zenvitor.VideoConverter.Component.ConfigFile;
using Math = System.Math;
using Timer = System.Timers.Timer;

namespace Zenvitor.VideoConverter
{
    partial class FormMain
    {
        /// <summary>
        /// Returns the root control of the page and, on the way, assigns form fields (btAdd,
        /// btEdit, lblStatus, chkShutdown, _panelStartAreaPage, ConvertAddFiles, _player, the track
        /// bars and others) and subscribes form-level events such as Load, FormClosed, Shown and
        /// MouseWheel. A second call would subscribe those handlers a second time.
        /// </summary>
        private Control CreatePageMainFormConvert()
        {
            // Key of the drag data that carries the dragged item's index within the list.
            // DoDragDrop in the drag-start hook stores it, and DragEnter, DragOver and DragDrop
            // test for it to tell an internal reorder apart from files dropped from outside.
            const string DragIndexFormat = "Zenvitor.VideoConverter.WControl.WUCItemTaskConversion.Index";

            // True while a batch of added files is still validating (InitializeEvent set) or a
            // conversion is running (ConvertEvent set). Each marker is cleared to null in the
            // continuation that ends its work. Add, clear, remove, drag reorder and the profile
            // popup return early while this holds.
            Func<bool> isBusy = () => ConversionParameter.Instance.InitializeEvent != null || ConversionParameter.Instance.ConvertEvent != null;

            WImageTableLayoutPanel panelPage = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 6,
            };
            // The second column has the same fixed 364 px width as the second column of
            // panelConvertFunction, so the Convert button sits under the player column.
            panelPage.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelPage.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 364));
            // Rows from top to bottom: top buttons (37), list and player (fills), player controls
            // (45), list buttons and player buttons (36), convert settings (106), status bar (28).
            // The list host spans rows 1 and 2, beside the player and its control strip.
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 37));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 106));
            panelPage.RowStyles.Add(new RowStyle(SizeType.Absolute, 28));
            // The same pair of WFormBase mouse handlers is attached to every background panel and
            // label in this method. The list panel calls them only when its own empty-state hit
            // test does not handle the event.
            panelPage.MouseDown += WFormBase.OnMouseDownHandler;
            panelPage.MouseMove += WFormBase.OnMouseMoveHandler;

            WImageFlowLayoutPanel panelTopButtons = new WImageFlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 0, 0, 0),
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Bottom,
            };
            panelTopButtons.MouseDown += WFormBase.OnMouseDownHandler;
            panelTopButtons.MouseMove += WFormBase.OnMouseMoveHandler;
            panelPage.Controls.Add(panelTopButtons, 0, 0);
            panelPage.SetColumnSpan(panelTopButtons, 2);

            // Its Click handler is attached further down, once ConvertAddFiles and isBusy are in
            // place.
            btAdd = new WImageButtonRoundCorner
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(132, TopButtonsHeight),

                Padding = new Padding(5),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                NormalImage = Images.add_normal,
                DownImage = Images.add_down,
                HoverImage = Images.add_hover,
                DisableImage = Images.add_normal.AlphaImage(51),
            };
            // Starts disabled. It is enabled when any item raises LastSelectedEvent, and disabled
            // again when the last-selected item is removed.
            btEdit = new WImageButtonRoundCorner
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(132, TopButtonsHeight),

                Padding = new Padding(5),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                NormalImage = Images.edit_normal,
                DownImage = Images.edit_down,
                HoverImage = Images.edit_hover,
                DisableImage = Images.edit_normal.AlphaImage(51),
                Disabled = true,
            };
            // Edits the task of the item marked LastSelected. When no item has that mark,
            // FormEdit.Edit receives null.
            btEdit.Click += (sender, args) =>
            {
                var conversion = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().FirstOrDefault(_conversion => _conversion.LastSelected);
                FormEdit.Edit(this, conversion == null ? null : conversion.ConversionTask);
            };
            panelTopButtons.Controls.AddRange(new Control[] { btAdd, btEdit });

            WImageTableLayoutPanel panelStatusBar = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(16, 0, 16, 0),
                ColumnCount = 3,
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Top,
            };
            panelStatusBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelStatusBar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelStatusBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelStatusBar.MouseDown += WFormBase.OnMouseDownHandler;
            panelStatusBar.MouseMove += WFormBase.OnMouseMoveHandler;
            panelPage.Controls.Add(panelStatusBar, 0, 5);
            panelPage.SetColumnSpan(panelStatusBar, 2);

            WImageLabel lblJobs = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                ForeColor = Color.FromArgb(92, 97, 104),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            lblJobs.MouseDown += WFormBase.OnMouseDownHandler;
            lblJobs.MouseMove += WFormBase.OnMouseMoveHandler;
            // Formats the bound ConversionTasks collection as "jobs: N". A value that is not a
            // Collection<ConversionTask>, such as null, shows 0. DataSourceUpdateMode.Never keeps
            // the label from writing back.
            lblJobs.AddDataBinding(_ => _.Text, ConversionParameter.Instance, _ => _.ConversionTasks, true, DataSourceUpdateMode.Never).Format += (sender, args) =>
                args.Value = $"{Lang.Get("jobs")}: {((args.Value as Collection<ConversionTask>)?.Count ?? 0)}";
            // Shows "adding files: path" while items validate, "list_converting" during a
            // conversion, and "ready" when either finishes.
            lblStatus = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(8, 0, 0, 0),
                ForeColor = Color.FromArgb(92, 97, 104),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            lblStatus.MouseDown += WFormBase.OnMouseDownHandler;
            lblStatus.MouseMove += WFormBase.OnMouseMoveHandler;
            // Read only when a conversion completes: if it is visible and checked, and the run was
            // not stopped, FormShutdown is shown instead of the completion message.
            chkShutdown = new WImageCheckBox
            {
                Dock = DockStyle.Right,
                AutoSize = true,
                ForeColor = Color.FromArgb(205, 207, 210),
                CheckedColor = Color.FromArgb(205, 207, 210),
                CheckBoxColor = Color.FromArgb(76, 83, 91),
                CheckBoxBackColor = Color.FromArgb(34, 43, 47),
            };
            panelStatusBar.Controls.AddRange(new Control[] { lblJobs, lblStatus, chkShutdown });

            WImagePanel panelStartAreaPageHost = new WImagePanel
            {
                Dock = DockStyle.Fill,
                BackgroundImage = Images.produce_bg,
                BackgroundImageLayout = ImageLayout.Stretch,
            };
            panelStartAreaPageHost.MouseDown += WFormBase.OnMouseDownHandler;
            panelStartAreaPageHost.MouseMove += WFormBase.OnMouseMoveHandler;
            // Draws the empty-list artwork on the host panel: the produce_fg picture centred
            // horizontally a quarter of the way down, the "drag_files" caption below it, and a
            // rounded "add files" pill below that. The pill colour comes from the host's Tag,
            // which the list's mouse handlers set. When Tag is not a Color the default colour is
            // used.
            panelStartAreaPageHost.Paint += (sender, args) =>
            {
                var ctrl = sender as Control;
                if (ctrl != null)
                {
                    var g = args.Graphics;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                    float dx, dy;
                    // dx and dy are the DPI scale factors. Every fixed pixel size in this drawing
                    // is multiplied by them so the layout grows on high-DPI screens.
                    DpiEx.RefreshDpi(ctrl, out dx, out dy);
                    // Top-left of the picture. Example: client area 800x600, picture 200 px wide,
                    // dx 1.5: x = (800 - 300) / 2 = 250 and y = 600 / 4 = 150.
                    Point point = new Point(Convert.ToInt32((ctrl.ClientSize.Width - Images.produce_fg.Width * dx) / 2), Convert.ToInt32(ctrl.ClientSize.Height / 4.0));

                    g.DrawImage(Images.produce_fg, new Rectangle(point, Size.Round(new SizeF(Images.produce_fg.Width * dx, Images.produce_fg.Height * dy))));

                    string s1;
                    SizeF s1Size;
                    using (SolidBrush sb = new SolidBrush(Color.FromArgb(78, 90, 108)))
                    {
                        s1 = Lang.Get("drag_files");
                        s1Size = g.MeasureString(s1, GlobalFonts.Font28Italic);
                        // The caption is centred horizontally and starts at the picture's scaled
                        // bottom edge.
                        g.DrawString(s1, GlobalFonts.Font28Italic, sb, new PointF((float)Math.Round((ctrl.ClientSize.Width - s1Size.Width) / 2), point.Y + (Images.produce_fg.Height * dy)));
                    }

                    string s2 = Lang.Get("add_files");
                    SizeF s2Size = g.MeasureString(s2, GlobalFonts.Font12);
                    // Pill width is the text width plus 40 scaled px, with a minimum of 136 scaled
                    // px. At dx 1, a 60 px text gives 100, raised to 136; a 120 px text gives 160.
                    float width = s2Size.Width + 40 * dx;
                    if (width < 136 * dx)
                    {
                        width = 136 * dx;
                    }
                    // The pill's top is the picture bottom plus the caption height plus a 16
                    // scaled px gap. The MouseDown, MouseMove, MouseUp and Click handlers rebuild
                    // this same rectangle for hit testing, so any change here has to be repeated
                    // there.
                    PointF location = new PointF((ctrl.ClientSize.Width - width) / 2f, point.Y + (Images.produce_fg.Height * dy) + s1Size.Height + 16 * dy);

                    g.DrawRoundRectangle(new RoundRectangleArgs
                                         {
                                             Rectangle = new RectangleF(location, new SizeF(width, 28 * dy)),
                                             CornerRadius = new ArcRadiusF(13),
                                             ScaleX = dx,
                                             ScaleY = dy,
                                             DrawBackground = true,
                                             BackgroundBrush = new SolidBrush(ctrl.Tag as Color? ?? Color.FromArgb(78, 90, 108)),
                                         });

                    // Centres the text together with a 20 px icon slot, then shifts the text right
                    // by that slot so the icon drawn at X - 16 sits to its left. Example: width
                    // 800, text 60, dx 1: (800 - 60 - 20) / 2 + 20 = 380, and the icon starts at
                    // 364.
                    PointF s2pointF = new PointF((ctrl.ClientSize.Width - s2Size.Width - 20 * dx) / 2f + 20 * dx, location.Y + (28 * dy - s2Size.Height) / 2);
                    // Centres the icon vertically inside the 28 px pill: (28 - iconHeight) * dy /
                    // 2 below the pill's top.
                    g.DrawImage(Images.add_hover, Rectangle.Round(new RectangleF(s2pointF.X - 16 * dx, location.Y + (28 - Images.add_hover.Height) * dy / 2, Images.add_hover.Width * dx, Images.add_hover.Height * dy)));
                    g.DrawString(s2, GlobalFonts.Font12, Brushes.White, s2pointF);
                }
            };

            // Holds one WUCItemTaskConversion per task. Reordering moves a child and its task at
            // the same indices, which relies on the child order and the ConversionTasks order
            // staying the same.
            _panelStartAreaPage = new WImageFlowLayoutPanelStartAreaPage
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(8, 5, 8, 5),
                BackColor = Color.FromArgb(72, 84, 100),
                BackColorWhenEmpty = Color.Transparent,
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Right,
            };
            // Runs the pill hit test only while the list is empty. Inside the pill it shows a hand
            // cursor and stores the pressed colour (left button) or the hover colour in the host's
            // Tag, then returns without calling the base handler. Outside the pill, or when items
            // exist, the WFormBase handler runs.
            _panelStartAreaPage.MouseDown += (sender, args) =>
            {
                var ctrl = sender as Control;
                if (ctrl != null && ctrl.Controls.Count <= 0)
                {
                    // MousePosition is in screen coordinates and is converted to the host's client
                    // space. The pill rectangle, however, is built from the list panel's
                    // ClientSize, so the test assumes the panel, docked to fill the host, has the
                    // same size and origin.
                    Point cursorLocation = panelStartAreaPageHost.PointToClient(MousePosition);
                    using (Graphics g = panelStartAreaPageHost.CreateGraphics())
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                        float dx, dy;
                        DpiEx.RefreshDpi(ctrl, out dx, out dy);

                        SizeF s1Size = g.MeasureString(Lang.Get("drag_files"), GlobalFonts.Font28Italic);
                        string s2 = Lang.Get("add_files");
                        SizeF s2Size = g.MeasureString(s2, GlobalFonts.Font12);
                        float width = s2Size.Width + 40 * dx;
                        if (width < 136 * dx)
                        {
                            width = 136 * dx;
                        }

                        // Same rectangle as the Paint handler uses: centred in x; y = height / 4 +
                        // scaled picture height + caption height + 16 * dy; height 28 * dy; corner
                        // radius 13.
                        using (GraphicsPath gp = g.CreateRoundPath(new RectangleF((ctrl.ClientSize.Width - width) / 2f, (ctrl.ClientSize.Height / 4.0f) + (Images.produce_fg.Height * dy) + s1Size.Height + 16 * dy, width, 28 * dy), new ArcRadiusF(13), dx, dy))
                        {
                            if (gp.IsVisible(cursorLocation))
                            {
                                ctrl.Cursor = Cursors.Hand;
                                // The host's Tag is read by the Paint handler as the pill colour,
                                // and Refresh repaints at once so the colour follows the pointer.
                                panelStartAreaPageHost.Tag = args.Button == MouseButtons.Left ? Color.FromArgb(85, 133, 161) : Color.FromArgb(28, 163, 233);
                                panelStartAreaPageHost.Refresh();
                                return;
                            }

                            ctrl.ResetCursor();
                            panelStartAreaPageHost.Tag = null;
                            panelStartAreaPageHost.Refresh();
                        }
                    }
                }

                WFormBase.OnMouseDownHandler(sender, args);
            };
            // Same hit test on every move. While the left button is held over the pill, the
            // pressed colour stays; otherwise the hover colour is used. Leaving the pill clears
            // the Tag back to the default colour.
            _panelStartAreaPage.MouseMove += (sender, args) =>
            {
                var ctrl = sender as Control;
                if (ctrl != null && ctrl.Controls.Count <= 0)
                {
                    Point cursorLocation = panelStartAreaPageHost.PointToClient(MousePosition);
                    using (Graphics g = panelStartAreaPageHost.CreateGraphics())
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                        float dx, dy;
                        DpiEx.RefreshDpi(ctrl, out dx, out dy);

                        SizeF s1Size = g.MeasureString(Lang.Get("drag_files"), GlobalFonts.Font28Italic);
                        string s2 = Lang.Get("add_files");
                        SizeF s2Size = g.MeasureString(s2, GlobalFonts.Font12);
                        float width = s2Size.Width + 40 * dx;
                        if (width < 136 * dx)
                        {
                            width = 136 * dx;
                        }

                        using (GraphicsPath gp = g.CreateRoundPath(new RectangleF((ctrl.ClientSize.Width - width) / 2f, (ctrl.ClientSize.Height / 4.0f) + (Images.produce_fg.Height * dy) + s1Size.Height + 16 * dy, width, 28 * dy), new ArcRadiusF(13), dx, dy))
                        {
                            if (gp.IsVisible(cursorLocation))
                            {
                                ctrl.Cursor = Cursors.Hand;
                                panelStartAreaPageHost.Tag = args.Button == MouseButtons.Left ? Color.FromArgb(85, 133, 161) : Color.FromArgb(28, 163, 233);
                                panelStartAreaPageHost.Refresh();
                                return;
                            }

                            ctrl.ResetCursor();
                            panelStartAreaPageHost.Tag = null;
                            panelStartAreaPageHost.Refresh();
                        }
                    }
                }

                WFormBase.OnMouseMoveHandler(sender, args);
            };
            // On release the hand cursor stays only over the pill, but the Tag is always cleared
            // so the pill drops back from the pressed colour to the default one. The base handler
            // is not called here.
            _panelStartAreaPage.MouseUp += (sender, args) =>
            {
                var ctrl = sender as Control;
                if (ctrl != null && ctrl.Controls.Count <= 0)
                {
                    Point cursorLocation = panelStartAreaPageHost.PointToClient(MousePosition);
                    using (Graphics g = panelStartAreaPageHost.CreateGraphics())
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                        float dx, dy;
                        DpiEx.RefreshDpi(ctrl, out dx, out dy);

                        SizeF s1Size = g.MeasureString(Lang.Get("drag_files"), GlobalFonts.Font28Italic);
                        string s2 = Lang.Get("add_files");
                        SizeF s2Size = g.MeasureString(s2, GlobalFonts.Font12);
                        float width = s2Size.Width + 40 * dx;
                        if (width < 136 * dx)
                        {
                            width = 136 * dx;
                        }

                        using (GraphicsPath gp = g.CreateRoundPath(new RectangleF((ctrl.ClientSize.Width - width) / 2f, (ctrl.ClientSize.Height / 4.0f) + (Images.produce_fg.Height * dy) + s1Size.Height + 16 * dy, width, 28 * dy), new ArcRadiusF(13), dx, dy))
                        {
                            if (gp.IsVisible(cursorLocation))
                            {
                                ctrl.Cursor = Cursors.Hand;
                            }
                            else
                            {
                                ctrl.ResetCursor();
                            }

                            panelStartAreaPageHost.Tag = null;
                            panelStartAreaPageHost.Refresh();
                        }
                    }
                }
            };
            // With no items, a click inside the pill acts like the Add button. With items, any
            // click that reaches the panel background clears every item's Selected flag.
            _panelStartAreaPage.Click += (sender, args) =>
            {
                var ctrl = sender as Control;
                if (ctrl != null)
                {
                    if (ctrl.Controls.Count <= 0)
                    {
                        Point cursorLocation = panelStartAreaPageHost.PointToClient(MousePosition);
                        using (Graphics g = panelStartAreaPageHost.CreateGraphics())
                        {
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                            float dx, dy;
                            DpiEx.RefreshDpi(ctrl, out dx, out dy);

                            SizeF s1Size = g.MeasureString(Lang.Get("drag_files"), GlobalFonts.Font28Italic);
                            string s2 = Lang.Get("add_files");
                            SizeF s2Size = g.MeasureString(s2, GlobalFonts.Font12);
                            float width = s2Size.Width + 40 * dx;
                            if (width < 136 * dx)
                            {
                                width = 136 * dx;
                            }

                            using (GraphicsPath gp = g.CreateRoundPath(new RectangleF((ctrl.ClientSize.Width - width) / 2f, (ctrl.ClientSize.Height / 4.0f) + (Images.produce_fg.Height * dy) + s1Size.Height + 16 * dy, width, 28 * dy), new ArcRadiusF(13), dx, dy))
                            {
                                if (gp.IsVisible(cursorLocation))
                                {
                                    btAdd.PerformClick();
                                }
                            }
                        }
                    }
                    else
                    {
                        // ForAll runs on PLINQ worker threads, so each property change is
                        // marshalled back to the control's own thread through
                        // BeginInvokeIfRequired.
                        ctrl.Controls.OfType<WUCItemTaskConversion>().AsParallel().ForAll(c => c.BeginInvokeIfRequired(new Action<WUCItemTaskConversion>(task => task.Selected = false), c));
                    }
                }
            };

            // Shared entry point for adding files, used by the Add dialog, file drops and the
            // command-line loop. It disables the list, expands folders, creates one disabled item
            // per file, arms InitializeEvent with one count per item, and chains a report and
            // re-enable step that runs once every item has finished validating.
            ConvertAddFiles = strings =>
            {
                // A null or empty input, or one that comes while a batch is validated or
                // converted, returns before the page switch, the wait cursor or any locking.
                if (strings == null || strings.Length == 0 || isBusy())
                {
                    return;
                }

                _btTopFrameConvert.PerformClick();

                // Saves the previous wait-cursor state so both the failure path and the final
                // continuation restore it instead of forcing it off.
                bool useWaitCursor = UseWaitCursor;
                UseWaitCursor = true;

                _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().AsParallel().ForAll(control =>
                        control.BeginInvokeIfRequired(new Action<WUCItemTaskConversion>(ucTask => ucTask.Enabled = false), control));
                _panelStartAreaPage.Enabled = false;

                // Lets the wait cursor and the disabled list paint before the directory scan,
                // which runs on the UI thread.
                Application.DoEvents();

                try
                {
                    // Each input path becomes its full path when it is a file, every file below it
                    // (all subfolder levels) when it is a folder, and nothing otherwise. Example:
                    // a folder holding x.mp4 and sub\y.avi, an existing b.mkv and a missing path
                    // give three full paths. The query is lazy, so an enumeration error surfaces
                    // inside this try when ToArray runs.
                    strings = strings.AsParallel().Aggregate(Enumerable.Empty<string>(), (result, s) =>
                    {
                        if (Directory.Exists(s))
                        {
                            return result.Concat(new DirectoryInfo(s).GetFiles("*", SearchOption.AllDirectories).AsParallel().Select(info => info.FullName));
                        }
                        return File.Exists(s) ? result.Concat(Enumerable.Repeat(new FileInfo(s).FullName, 1)) : result;
                    }).ToArray();
                }
                catch
                {
                    // Undoes the disabling and the cursor change before rethrowing.
                    // InitializeEvent has not been set at this point, so isBusy stays false.
                    _panelStartAreaPage.Enabled = true;
                    _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().AsParallel().ForAll(control =>
                            control.BeginInvokeIfRequired(new Action<WUCItemTaskConversion>(ucTask => ucTask.Enabled = true), control));
                    UseWaitCursor = useWaitCursor;
                    throw;
                }

                // Number of items already in the list, which is also the index the first new item
                // will take. Example: 3 existing items plus 2 new ones puts the new ones at 3 and
                // 4, and index 3 is scrolled into view later.
                int oldIndex = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().Count();
                PointF dpi;
                PointF scale;
                DpiEx.RefreshDpi(_panelStartAreaPage, out dpi, out scale);
                // Items start disabled and are enabled again by the final continuation, so they
                // cannot be used while their batch is still validating.
                Control[] controls = strings.Select(fileName => (Control)new WUCItemTaskConversion(fileName, scale) { Enabled = false }).ToArray();

                // One count per new item, signalled once from each item's validation-done callback
                // in ControlAdded. If the expansion found no files, the count is 0, the event is
                // already set, and the report runs at once showing zero added.
                CountdownEvent initializeEvent = new CountdownEvent(controls.Length);
                ConversionParameter.Instance.InitializeEvent = initializeEvent;

                // Per-batch tally read through dynamic by the validation callbacks and by the
                // report. The bags are concurrent because validation results can arrive on worker
                // threads.
                _panelStartAreaPage.Tag = new
                                          {
                                              Count = controls.Length,
                                              ListSuccessful = new ConcurrentBag<string>(),
                                              ListFailed = new ConcurrentBag<string>(),
                                          };

                // The wait runs on the thread pool so the UI stays responsive. Both continuations
                // use the synchronization context captured here, so this delegate has to be called
                // on the UI thread, which is why the command-line loop marshals its call.
                Task.Factory.StartNew(arg =>
                    {
                        if (arg is CountdownEvent)
                        {
                            (arg as CountdownEvent).Wait();
                        }
                    }, initializeEvent, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                    .ContinueWith(task =>
                    {
                        // Takes the tally and clears it, so a validation callback arriving
                        // afterwards finds no Tag and does not count.
                        dynamic tag = _panelStartAreaPage.Tag;
                        _panelStartAreaPage.Tag = null;

                        if (tag != null)
                        {
                            int duration = 2000;
                            // Builds the report. Example: Count 5, 2 successful, 1 failed: 5 > 2;
                            // 5 - 2 - 1 = 2 gives "2 file(s) already in the task list." with a 6 s
                            // duration; 1 failure raises it to 10 s and lists the failed path
                            // indented. When every file succeeds, only the base text shows, for 2
                            // s.
                            string text = string.Format(Lang.Get("add_files_tips"), tag.ListSuccessful.Count);

                            if (tag.Count > tag.ListSuccessful.Count)
                            {
                                if (tag.Count - tag.ListSuccessful.Count - tag.ListFailed.Count > 0)
                                {
                                    duration = 6000;
                                    text = string.Format("{0}{1}{2} file(s) already in the task list.", text, Environment.NewLine, (object)(tag.Count - tag.ListSuccessful.Count - tag.ListFailed.Count));
                                }
                                if (tag.ListFailed.Count > 0)
                                {
                                    duration = 10000;
                                    text = string.Format("{0}{1}{2} file(s) failed:", text, Environment.NewLine, (object)tag.ListFailed.Count);
                                    text = string.Format("{0}{1}{2}", text, Environment.NewLine, string.Join(Environment.NewLine, ((IEnumerable<string>)tag.ListFailed).Select(s => string.Format("        {0}", s))));
                                }
                            }

                            // The tooltip appears just under the Add button.
                            ToolTip.Show(text, btAdd, new Point(5, btAdd.Height - 2), duration);
                        }

                        lblStatus.Text = Lang.Get("ready");

                        // Clearing InitializeEvent to null is what makes isBusy false again. The
                        // event is disposed only after the shared reference has been cleared.
                        var countdownEvent = ConversionParameter.Instance.InitializeEvent;
                        ConversionParameter.Instance.InitializeEvent = null;
                        if (countdownEvent != null)
                        {
                            countdownEvent.Dispose();
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext())
                    .ContinueWith(task =>
                        {
                            _panelStartAreaPage.Enabled = true;
                            _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().AsParallel()
                                .ForAll(control => control.BeginInvokeIfRequired(new Action<WUCItemTaskConversion>(ucTask => ucTask.Enabled = true), control));
                            // If items exist but none carries LastSelected, the first item gets
                            // it, so the player and the Edit button have a target.
                            if (_panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().AsParallel().Any())
                            {
                                if (!_panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().AsParallel().Any(control => control.LastSelected))
                                {
                                    _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().First().LastSelected = true;
                                }
                            }

                            // Re-lays out the list and scrolls to the first new item.
                            // ElementAtOrDefault returns null when no item sits at that index, in
                            // which case nothing scrolls.
                            ElapsedEventHandler handler = (o, eventArgs) =>
                            {
                                _panelStartAreaPage.PerformLayout();
                                _panelStartAreaPage.Refresh();

                                WUCItemTaskConversion c = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().ElementAtOrDefault(oldIndex);
                                if (c != null)
                                {
                                    _panelStartAreaPage.ScrollControlIntoView(c);
                                }
                            };

                            // The handler runs once now and once more 500 ms later from a one-shot
                            // timer. SynchronizingObject makes the timer's Elapsed run on the
                            // panel's thread, and the second pass catches layout that settles
                            // after the DoEvents call.
                            handler(null, null);
                            UseWaitCursor = useWaitCursor;

                            Application.DoEvents();

                            new Timer
                            {
                                Interval = 500,
                                AutoReset = false,
                                Enabled = true,
                                SynchronizingObject = _panelStartAreaPage,
                            }.Elapsed += handler;
                        }, TaskScheduler.FromCurrentSynchronizationContext());

                Application.DoEvents();

                // Adding the items raises ControlAdded for each one, which starts its validation.
                // InitializeEvent and the tally are set before this call so that no item's done
                // callback can run before there is an event to signal.
                _panelStartAreaPage.AddRangeControl(controls, true);
            };

            // An internal drag is offered Move only when its carried index passes the Between test
            // against -1 and the current item count.
            _panelStartAreaPage.DragEnter += (sender, args) =>
            {
                if (args.Data.GetDataPresent(DragIndexFormat))
                {
                    int v = args.Data.GetData(DragIndexFormat) as int? ?? -1;
                    if (v.Between(-1, _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().Count()))
                    {
                        args.Effect = args.AllowedEffect & DragDropEffects.Move;
                    }
                }

                // Files dropped from outside are taken as a Copy so they can be added to the list.
                if (args.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    args.Effect = args.AllowedEffect & DragDropEffects.Copy;
                }

                // Errors from the DragDropExt calls are swallowed so they never stop the handler's
                // own drag logic. The same pattern appears in DragOver, DragLeave, DragDrop and
                // the drag-start hook.
                try
                {
                    DragDropExt.DragEnter(sender as Control, args.Data, new Point(args.X, args.Y), args.Effect);
                }
                catch
                {
                }
            };
            // For internal drags, finds the target slot under the pointer and scrolls the list
            // when the pointer nears its top or bottom edge.
            _panelStartAreaPage.DragOver += (sender, args) =>
            {
                Point screenPoint = new Point(args.X, args.Y);
                if (args.Data.GetDataPresent(DragIndexFormat))
                {
                    WUCItemTaskConversion[] controls = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().ToArray();
                    int oldIndex = args.Data.GetData(DragIndexFormat) as int? ?? -1;
                    if (oldIndex.Between(-1, controls.Length))
                    {
                        Point point2 = _panelStartAreaPage.PointToClient(screenPoint);
                        // Target slot from the pointer's Y. The first item also takes anything
                        // above its bottom margin, the last item anything below its top margin,
                        // and middle items their band including margins. Example: items at 0–50,
                        // 55–105 and 110–160 with 3 px margins: Y = 80 gives index 1 and Y = -10
                        // gives index 0.
                        int newIndex = controls.Select((item, i) => new { Item = item, Index = i }).FirstOrDefault(item =>
                        {
                            if (item.Index == 0)
                            {
                                return point2.Y <= item.Item.Bottom + item.Item.Margin.Bottom;
                            }
                            if (item.Index == controls.Length - 1)
                            {
                                return point2.Y >= item.Item.Top - item.Item.Margin.Top;
                            }
                            return point2.Y.BetweenOrEqual(item.Item.Top - item.Item.Margin.Top, item.Item.Bottom + item.Item.Margin.Bottom);
                        })?.Index ?? -1;
                        // Dropping onto the item's own slot, or onto no slot, is shown as not
                        // allowed.
                        if (oldIndex == newIndex || newIndex < 0)
                        {
                            args.Effect = DragDropEffects.None;
                        }
                        else
                        {
                            args.Effect = args.AllowedEffect & DragDropEffects.Move;
                        }

                        Rectangle rectangle = _panelStartAreaPage.ClientRectangle;
                        VScrollProperties vs = _panelStartAreaPage.VerticalScroll;
                        // Auto-scroll: within 120 px of an edge the list scrolls by SmallChange ×
                        // 8, within 60 px by SmallChange × 32, clamped to the scroll range.
                        // Example: SmallChange 5 and the pointer 40 px below the top scrolls up by
                        // 160.
                        if (vs.Value > vs.Minimum && point2.Y < rectangle.Top + 120)
                        {
                            vs.Value = (vs.Value - vs.SmallChange * (point2.Y < rectangle.Top + 60 ? 32 : 8)).EnsureRange(vs.Minimum, vs.Maximum);
                            _panelStartAreaPage.PerformLayout();
                            _panelStartAreaPage.Refresh();
                        }
                        if (vs.Value < vs.Maximum && point2.Y > rectangle.Bottom - 120)
                        {
                            vs.Value = (vs.Value + vs.SmallChange * (point2.Y > rectangle.Bottom - 60 ? 32 : 8)).EnsureRange(vs.Minimum, vs.Maximum);
                            _panelStartAreaPage.PerformLayout();
                            _panelStartAreaPage.Refresh();
                        }
                    }
                }

                try
                {
                    DragDropExt.DragOver(screenPoint, args.Effect);
                }
                catch
                {
                }
            };
            _panelStartAreaPage.DragLeave += (sender, args) =>
            {
                try
                {
                    DragDropExt.DragLeave();
                }
                catch
                {
                }
            };
            // DragDropExt.Drop runs before the busy check so its drag state ends even when the
            // drop itself is refused.
            _panelStartAreaPage.DragDrop += (sender, args) =>
            {
                Point p1 = new Point(args.X, args.Y);
                try
                {
                    DragDropExt.Drop(args.Data, p1, args.Effect);
                }
                catch
                {
                }

                if (isBusy())
                {
                    return;
                }

                if (args.Data.GetDataPresent(DragIndexFormat))
                {
                    WUCItemTaskConversion[] controls = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().ToArray();
                    int oldIndex = args.Data.GetData(DragIndexFormat) as int? ?? -1;
                    if (oldIndex.Between(-1, controls.Length))
                    {
                        Point point = _panelStartAreaPage.PointToClient(p1);
                        // Uses the same slot rule as DragOver, so the drop lands where the drag
                        // feedback showed.
                        int newIndex = controls.Select((item, i) => new { Item = item, Index = i }).FirstOrDefault(item =>
                        {
                            if (item.Index == 0)
                            {
                                return point.Y <= item.Item.Bottom + item.Item.Margin.Bottom;
                            }
                            if (item.Index == controls.Length - 1)
                            {
                                return point.Y >= item.Item.Top - item.Item.Margin.Top;
                            }
                            return point.Y.BetweenOrEqual(item.Item.Top - item.Item.Margin.Top, item.Item.Bottom + item.Item.Margin.Bottom);
                        })?.Index ?? -1;
                        if (oldIndex != newIndex && newIndex >= 0)
                        {
                            // Moves the control and its task to the same index so the list and
                            // ConversionTasks stay in the same order.
                            _panelStartAreaPage.Controls.SetChildIndex(controls[oldIndex], newIndex);
                            ConversionParameter.Instance.ConversionTasks.Move(oldIndex, newIndex);
                        }
                    }
                }

                if (args.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // A drop whose data is not a string array passes null, which ConvertAddFiles
                    // ignores.
                    ConvertAddFiles(args.Data.GetData(DataFormats.FileDrop) as string[]);
                }
            };
            // When the page becomes visible, every child is enabled and then repainted by its own
            // 50 ms timer. With count++ < 10, ticks 1 to 10 refresh the child and the 11th
            // disposes the timer, giving about half a second of repaints.
            _panelStartAreaPage.VisibleChanged += (sender, args) =>
            {
                var ctrl = sender as WImageFlowLayoutPanel;
                if (ctrl != null && ctrl.Visible)
                {
                    ctrl.Controls.OfType<Control>().ForEach(control =>
                    {
                        control.Enabled = true;
                        int count = 0;
                        new Timer
                        {
                            Interval = 50,
                            AutoReset = true,
                            Enabled = true,
                            SynchronizingObject = control,
                        }.Elapsed += (o, eventArgs) =>
                        {
                            var timer = o as Timer;
                            if (timer != null && timer.SynchronizingObject is Control)
                            {
                                if (count++ < 10)
                                {
                                    (timer.SynchronizingObject as Control).Refresh();
                                }
                                else
                                {
                                    timer.Dispose();
                                }
                            }
                        };
                        control.Refresh();
                    });
                }
            };
            panelStartAreaPageHost.Controls.Add(_panelStartAreaPage);
            panelPage.Controls.Add(panelStartAreaPageHost, 0, 1);
            panelPage.SetRowSpan(panelStartAreaPageHost, 2);

            // Refused while busy. Otherwise the files chosen in a multi-select dialog go to
            // ConvertAddFiles.
            btAdd.Click += (sender, args) =>
            {
                if (isBusy())
                {
                    return;
                }

                using (OpenFileDialog dialog = new OpenFileDialog
                                               {
                                                   RestoreDirectory = true, Multiselect = true, SupportMultiDottedExtensions = true,
                                                   Filter = string.Format("{0}({1})|{1}|{2}",
                                                           Lang.Get("supported_media"),
                                                           AllFormats,
                                                           AllFormatsFilters.Aggregate(string.Empty, (result, line) => !string.IsNullOrEmpty(line) && line.StartsWith("*.") ? string.Format("{0}({1})|{1}|", result, line) : string.Format("{0}{1}", result, line)).Trim("| ".ToCharArray())
                                                           ),
                                                   AutoUpgradeEnabled = false,
                                               })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        ConvertAddFiles(dialog.FileNames);
                    }
                }
            };

            WImageTableLayoutPanel panelStartAreaButtons = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(13, 0, 0, 0),
                ColumnCount = 3,
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Top | AnchorStyles.Right,
            };
            panelStartAreaButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelStartAreaButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelStartAreaButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelStartAreaButtons.MouseDown += WFormBase.OnMouseDownHandler;
            panelStartAreaButtons.MouseMove += WFormBase.OnMouseMoveHandler;
            panelPage.Controls.Add(panelStartAreaButtons, 0, 3);

            // Tag holds the "don't ask again" state. It starts false, and whatever
            // WMessageBox.Show returns through its ref argument is stored back, so once it becomes
            // true later clicks skip the confirmation.
            btClear = new WImageButton
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(176, 0),
                Margin = new Padding(0, 0, 24, 0),
                NormalImage = Images.clear_list_normal,
                DownImage = Images.clear_list_down,
                HoverImage = Images.clear_list_hover,
                DisableImage = Images.clear_list_normal.AlphaImage(51),
                ImageAlign = ContentAlignment.MiddleLeft,
                NormalForeColor = Color.FromArgb(205, 207, 210),
                DownForeColor = Color.FromArgb(85, 133, 161),
                HoverForeColor = Color.FromArgb(28, 163, 233),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                Tag = false
            };
            btClear.Click += (sender, args) =>
            {
                if (isBusy())
                {
                    return;
                }

                if (_panelStartAreaPage.HasChildren)
                {
                    bool? warned = ((Control)sender).Tag as bool?;
                    if (warned == true || DialogResult.Yes == WMessageBox.Show(ref warned, Lang.Get("clear_convert_task_confirm"), Lang.Get("confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        ((Control)sender).Tag = warned;

                        bool useWaitCursor = UseWaitCursor;
                        UseWaitCursor = true;
                        Application.DoEvents();

                        try
                        {
                            _panelStartAreaPage.SuspendLayout();
                            try
                            {
                                // Removes every item except the first, from the end backwards,
                                // inside one layout suspension; Controls.Clear then removes the
                                // rest. Each removal raises ControlRemoved, which unlocks the
                                // file, drops the task from ConversionTasks and cleans up the
                                // item.
                                _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().Skip(1).Reverse().ForEach(_panelStartAreaPage.Controls.Remove);
                            }
                            finally
                            {
                                _panelStartAreaPage.ResumeLayout();
                            }
                            _panelStartAreaPage.Controls.Clear();
                        }
                        finally
                        {
                            UseWaitCursor = useWaitCursor;
                        }
                    }
                }
            };
            btRemove = new WImageButton
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(176, 0),
                Margin = new Padding(0, 0, 24, 0),
                NormalImage = Images.remove_selected_normal,
                DownImage = Images.remove_selected_down,
                HoverImage = Images.remove_selected_hover,
                DisableImage = Images.remove_selected_normal.AlphaImage(51),
                ImageAlign = ContentAlignment.MiddleLeft,
                NormalForeColor = Color.FromArgb(205, 207, 210),
                DownForeColor = Color.FromArgb(85, 133, 161),
                HoverForeColor = Color.FromArgb(28, 163, 233),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                Tag = false
            };
            btRemove.Click += (sender, args) =>
            {
                if (isBusy())
                {
                    return;
                }

                // Only items with Selected set are removed. With none selected, no prompt is shown
                // and nothing changes.
                WUCItemTaskConversion[] conversionItems = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().Where(control => control.Selected).ToArray();
                bool? warned = ((Control)sender).Tag as bool?;

                if (conversionItems.Length != 0 && (warned == true || DialogResult.Yes == WMessageBox.Show(ref warned, Lang.Get("remove_convert_task_confirm"), Lang.Get("confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question)))
                {
                    ((Control)sender).Tag = warned;
                    bool useWaitCursor = UseWaitCursor;
                    UseWaitCursor = true;
                    Application.DoEvents();
                    try
                    {
                        // Removal runs from the last selected item back to the first. As with
                        // Clear, ControlRemoved does the per-item cleanup.
                        conversionItems.Reverse().ForEach(_panelStartAreaPage.Controls.Remove);
                    }
                    finally
                    {
                        UseWaitCursor = useWaitCursor;
                    }
                }
            };
            chkMerge = new WImageCheckBox
            {
                Dock = DockStyle.Right,
                AutoSize = true,
                ForeColor = Color.FromArgb(205, 207, 210),
                CheckedColor = Color.FromArgb(205, 207, 210),
                CheckBoxColor = Color.FromArgb(76, 83, 91),
                CheckBoxBackColor = Color.FromArgb(34, 43, 47),
            };
            // Copies the check into MergeMode and resets OutputDirectory to the saved setting. The
            // PropertyChanged handler sets Checked back from MergeMode, and the loop stops because
            // CheckedChanged is not raised when the value is unchanged.
            chkMerge.CheckedChanged += (sender, args) =>
            {
                ConversionParameter.Instance.MergeMode = ((CheckBox)sender).Checked;
                ConversionParameter.Instance.OutputDirectory = Program.AppSettings.ConvertOutputDir;
            };
            panelStartAreaButtons.Controls.AddRange(new Control[] { btClear, btRemove, chkMerge });

            // Disabling remembers the current Checked in Tag (only if nothing is stored yet) and
            // unchecks the box; enabling restores the remembered value and clears Tag. Example:
            // checked, then GIF is chosen: Tag = true, box unchecked and disabled; choosing GIF
            // again keeps Tag; choosing another profile re-enables it, checked.
            Action<bool> EnabledMergeMode = enable =>
            {
                if (enable)
                {
                    chkMerge.Enabled = true;
                    bool? merge = chkMerge.Tag as bool?;
                    if (merge != null)
                    {
                        chkMerge.Checked = merge.Value;
                    }
                    chkMerge.Tag = null;
                }
                else
                {
                    if (!(chkMerge.Tag is bool))
                    {
                        chkMerge.Tag = chkMerge.Checked;
                    }
                    chkMerge.Checked = false;
                    chkMerge.Enabled = false;
                }
            };

            _player = new WImagePictureBoxFFMpeg
            {
                Dock = DockStyle.Fill,
                BackColor = Color.Black,
                Image = Images.player_pic,
                SizeMode = PictureBoxSizeMode.Zoom,
            };
            _player.MouseDown += WFormBase.OnMouseDownHandler;
            _player.MouseMove += WFormBase.OnMouseMoveHandler;
            // The player image is bound to the form's Play value through OnPlayerImageFormat.
            // LastSelectedEvent and ControlRemoved also set _player.Image directly.
            _player.AddDataBinding(_ => _.Image, this, _ => _.Play, true, DataSourceUpdateMode.Never).Format += OnPlayerImageFormat;

            WImagePanel panelPlayer = new WImagePanel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(0, 0, 1, 0),
                BorderColor = Color.FromArgb(31, 36, 44),
                BorderSides = AnchorStyles.Right,
            };
            panelPlayer.Controls.Add(_player);
            panelPage.Controls.Add(panelPlayer, 1, 1);

            WImagePanel panelPlayerControl = new WImagePanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(31, 36, 44),
                Size = new Size(500, 50),
            };
            panelPlayerControl.MouseDown += WFormBase.OnMouseDownHandler;
            panelPlayerControl.MouseMove += WFormBase.OnMouseMoveHandler;

            WImageCheckBox btPlay = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                AutoCheck = false,
                Bounds = new Rectangle(9, 13, 26, 26),
                NormalImage = Images.play_normal,
                HoverImage = Images.play_hover,
                DownImage = Images.play_down,
                DisableImage = Images.play_normal.AlphaImage(51),
                NormalImageChecked = Images.edit_play_stop_down,
                HoverImageChecked = Images.edit_play_stop_hover,
                DownImageChecked = Images.edit_play_stop_down,
                DisableImageChecked = Images.edit_play_stop_down.AlphaImage(51),
            };
            // AutoCheck is off, so this handler alone decides the state. When not playing, it
            // first picks the LastSelected item's task. The box is checked only if nothing is
            // busy, a task exists, its State is at least Valid and the box was unchecked; in every
            // other case it ends up unchecked.
            btPlay.Click += (sender, args) =>
            {
                if (!Playing)
                {
                    var conversion = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().FirstOrDefault(conversion1 => conversion1.LastSelected);
                    ConversionTask = conversion == null ? null : conversion.ConversionTask;
                }

                if (sender is CheckBox && !((CheckBox)sender).AutoCheck)
                {
                    ((CheckBox)sender).CheckState = ConversionParameter.Instance.InitializeEvent == null && ConversionParameter.Instance.ConvertEvent == null && ConversionTask != null && ConversionTask.State >= TaskState.Valid && ((CheckBox)sender).CheckState == CheckState.Unchecked ? CheckState.Checked : CheckState.Unchecked;
                }

                LoopPlay = false;
            };
            // The Checked binding writes back to Play on change, so toggling the box is what
            // starts or stops preview. Format maps a non-bool Play, such as null, to unchecked.
            btPlay.AddDataBinding(_ => _.Checked, this, _ => _.Play, true, DataSourceUpdateMode.OnPropertyChanged).Format += (sender, args) =>
                args.Value = args.Value is bool && (bool)args.Value;
            // The Text binding exists only to refresh the tooltip when Checked changes. Setting
            // the value to null keeps the button from showing a caption.
            btPlay.AddDataBinding(_ => _.Text, btPlay, _ => _.Checked, true, DataSourceUpdateMode.Never).Format += (sender, args) =>
            {
                ToolTip.SetToolTip(btPlay, Convert.ToBoolean(args.Value) ? Lang.Get("pause") : Lang.Get("play"));
                args.Value = null;
            };
            // The binding's Format runs only when Checked changes, so a language switch refreshes
            // the tooltip separately.
            Lang.CurrentLanguageChanged += (sender, args) => btPlay.InvokeIfRequired(new Action(() => ToolTip.SetToolTip(btPlay, btPlay.Checked ? Lang.Get("pause") : Lang.Get("play"))));
            // Clicking the picture starts preview when idle; while playing it does nothing.
            _player.Click += (sender, args) =>
            {
                if (!Playing)
                {
                    btPlay.PerformClick();
                }
            };

            WImageButton btStop = new WImageButton
            {
                Bounds = new Rectangle(38, 13, 26, 26),
                NormalImage = Images.stop_normal,
                HoverImage = Images.stop_hover,
                DownImage = Images.stop_down,
                DisableImage = Images.stop_normal.AlphaImage(51),
            };
            btStop.Click += (sender, args) => Play = null;

            // Placed from panelPlayerControl's design width of 500 and anchored right, so it stays
            // at the right edge as the panel resizes.
            WImageLabel lblTimer = new WImageLabel
            {
                Bounds = new Rectangle(panelPlayerControl.Right - 305, 2, 260, 13),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                TextAlign = ContentAlignment.MiddleRight,
                ForeColor = Color.FromArgb(205, 207, 210),
                Font = GlobalFonts.Font11,
            };
            lblTimer.AddDataBinding(_ => _.Text, this, _ => _.Duration, true, DataSourceUpdateMode.Never);

            float scaleX, scaleY;
            DpiEx.RefreshDpi(this, out scaleX, out scaleY);
            // Seek bar with steps of 1000, 10000 and 60000. Its width of panel width minus 104
            // leaves room for the Play and Stop buttons on the left and the mute button on the
            // right; the anchors stretch it with the panel. Slider thickness is scaled by the DPI
            // factor.
            _trackBarPlay = new WImageTrackBar
            {
                Bounds = new Rectangle(67, 14, panelPlayerControl.Width - 104, 24),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                JumpToMouse = true,
                ChangeSmall = 1000,
                ChangeLarge = 10000,
                ChangeLargeLarge = 60000,
                FloatValue = false,
                SliderWidthHigh = 3f * scaleY,
                SliderWidthLow = 3f * scaleY,
                SliderCapStart = LineCap.Round,
                SliderCapEnd = LineCap.Round,
                SliderColorHigh = new ColorLinearGradient(Color.FromArgb(54, 58, 66)),
                SliderColorLow = new ColorLinearGradient(Color.FromArgb(28, 201, 198), Color.FromArgb(56, 113, 138)),
                ThumbImage = Images.control_video_bar,
            };
            _trackBarVolume = new WImageTrackBar
            {
                Orientation = Orientation.Vertical,
                JumpToMouse = true,
                MaxValue = 100,
                Value = 100,
                FloatValue = false,
                SliderWidthHigh = 3f * scaleY,
                SliderWidthLow = 3f * scaleY,
                SliderCapStart = LineCap.Round,
                SliderCapEnd = LineCap.Round,
                SliderColorHigh = new ColorLinearGradient(Color.FromArgb(31, 36, 44)),
                SliderColorLow = new ColorLinearGradient(Color.FromArgb(28, 163, 233)),
                ThumbImage = Images.control_video_bar,
                Size = Size.Round(new SizeF(20f * scaleX, 80f * scaleY)),
            };
            _trackBarVolume.MouseWheel += (sender, args) =>
            {
                // Converts wheel delta into steps. One notch is 120, so with 3 scroll lines a
                // notch up gives l = 3 and the value rises by 3 × ChangeSmall; a notch down gives
                // -3.
                int l = args.Delta * SystemInformation.MouseWheelScrollLines / 120;
                var self = ((WImageTrackBar)sender);
                self.Value += self.ChangeSmall * l;
            };

            WImageCheckBox btMute = new WImageCheckBox
            {
                Appearance = Appearance.Button,
                Bounds = new Rectangle(panelPlayerControl.Right - TopButtonsHeight, 11, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.volume_normal,
                DownImage = Images.volume_down,
                HoverImage = Images.volume_hover,
                DisableImage = Images.volume_normal.AlphaImage(51),
                NormalImageChecked = Images.volume_disable,
                DisableImageChecked = Images.volume_disable.AlphaImage(51),
            };
            // Two-way binding between the button's Checked and the form's Mute.
            btMute.AddDataBinding(_ => _.Checked, this, _ => _.Mute, false, DataSourceUpdateMode.OnPropertyChanged);
            btMute.AddDataBinding(_ => _.Text, btMute, _ => _.Checked, true, DataSourceUpdateMode.Never).Format += (sender, args) =>
            {
                ToolTip.SetToolTip(btMute, Convert.ToBoolean(args.Value) ? Lang.Get("unmute") : Lang.Get("mute"));
                args.Value = null;
            };
            Lang.CurrentLanguageChanged += (sender, args) => btMute.InvokeIfRequired(new Action(() => ToolTip.SetToolTip(btMute, btMute.Checked ? Lang.Get("unmute") : Lang.Get("mute"))));

            WPopup dropDownVolume = new WPopup(_trackBarVolume)
            {
                BackColor = Color.FromArgb(48, 56, 66),
                ShowingAnimation = PopupAnimations.Blend,
                HidingAnimation = PopupAnimations.Blend
            };
            // Cancels a close caused by a click or focus change while the pointer is on the mute
            // button (grown by 2 px). The click then toggles mute instead of closing and reopening
            // the popup, and focus goes back to the slider.
            dropDownVolume.Closing += (sender, args) =>
            {
                switch (args.CloseReason)
                {
                    case ToolStripDropDownCloseReason.AppFocusChange:
                    case ToolStripDropDownCloseReason.AppClicked:
                    case ToolStripDropDownCloseReason.ItemClicked:
                        {
                            Rectangle rectangle = btMute.Parent.RectangleToScreen(btMute.Bounds);
                            rectangle.Inflate(2, 2);
                            if (rectangle.Contains(MousePosition))
                            {
                                args.Cancel = true;
                                _trackBarVolume.Focus();
                            }
                        }
                        break;
                }
            };

            // Opens the volume popup if needed. Checking stores the current Volume in Tag and sets
            // it to 0; unchecking restores Volume from Tag, and a null Tag gives 0.
            btMute.Click += (sender, args) =>
            {
                var ctrl = sender as CheckBox;
                if (ctrl != null)
                {
                    if (!dropDownVolume.Visible)
                    {
                        dropDownVolume.Show(ctrl, new Point((ctrl.Width - _trackBarVolume.Width) / 2, 0), ToolStripDropDownDirection.AboveRight);
                    }

                    if (ctrl.Checked)
                    {
                        ctrl.Tag = Volume;
                        Volume = 0;
                    }
                    else
                    {
                        Volume = Convert.ToInt32(ctrl.Tag);
                    }

                    _trackBarVolume.Focus();
                }
            };
            // Hovering opens the volume popup only when this form is the foreground window, so it
            // does not appear over another application.
            btMute.MouseEnter += (sender, args) =>
            {
                var ctrl = sender as CheckBox;
                if (ctrl != null)
                {
                    Form f = ctrl.FindForm();
                    var activeHandle = NativeMethods.GetForegroundWindow();
                    if (f != null && f.Handle == activeHandle)
                    {
                        if (!dropDownVolume.Visible)
                        {
                            dropDownVolume.Show(ctrl, new Point((ctrl.Width - _trackBarVolume.Width) / 2, 0), ToolStripDropDownDirection.AboveRight);
                        }
                    }
                }
            };
            // Wheel over the mute button moves the volume slider by the same step rule as the
            // slider's own wheel handler.
            btMute.MouseWheel += (sender, args) =>
            {
                int l = args.Delta * SystemInformation.MouseWheelScrollLines / 120;
                _trackBarVolume.Value += _trackBarVolume.ChangeSmall * l;
            };

            panelPlayerControl.Controls.AddRange(new Control[] { btPlay, btStop, _trackBarPlay, lblTimer, btMute });
            lblTimer.BringToFront();
            panelPage.Controls.Add(panelPlayerControl, 1, 2);

            WImageTableLayoutPanel panelPlayerAreaButtons = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
            };
            panelPlayerAreaButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelPlayerAreaButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelPlayerAreaButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelPlayerAreaButtons.MouseDown += WFormBase.OnMouseDownHandler;
            panelPlayerAreaButtons.MouseMove += WFormBase.OnMouseMoveHandler;

            WImageButton btZoom = new WImageButton
            {
                Dock = DockStyle.Fill,
                NormalImage = Images.max_view_normal,
                DownImage = Images.max_view_down,
                HoverImage = Images.max_view_hover,
                DisableImage = Images.max_view_normal.AlphaImage(51),
            };
            // Records in Tag the task the zoom button refers to at press time: the playing task,
            // or the LastSelected item's task or null.
            btZoom.MouseDown += (sender, args) =>
            {
                if (Playing)
                {
                    ((Control)sender).Tag = ConversionTask;
                    return;
                }

                WUCItemTaskConversion c = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().FirstOrDefault(conversion => conversion.LastSelected);
                ((Control)sender).Tag = c == null ? null : c.ConversionTask;
            };
            // While playing, opens FormPlayer on the current task at the current position;
            // otherwise on the LastSelected item's task from the start, or with null when nothing
            // is selected.
            btZoom.Click += (sender, args) =>
            {
                TimeSpan position = TimeSpan.Zero;
                ConversionTask conversionTask = null;
                if (Playing)
                {
                    position = CurrentDuration;
                    conversionTask = ConversionTask;
                }
                else
                {
                    WUCItemTaskConversion c = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().FirstOrDefault(conversion => conversion.LastSelected);
                    conversionTask = c == null ? null : c.ConversionTask;
                }

                FormPlayer.Playback(this, conversionTask, position, true);
            };

            WImageButton btScreen = new WImageButton
            {
                Dock = DockStyle.Fill,
                NormalImage = Images.screenshot_normal,
                DownImage = Images.screenshot_down,
                HoverImage = Images.screenshot_hover,
                DisableImage = Images.screenshot_normal.AlphaImage(51),
            };
            // One-shot timer kept in btScreen.Tag. After a snapshot result has shown for 1 s, the
            // timer restores the normal tooltip text 1.5 s after it is started.
            Timer snapshotTipTimer = new Timer
            {
                Interval = 1500,
                AutoReset = false,
                SynchronizingObject = btScreen,
            };
            snapshotTipTimer.Elapsed += (sender, args) => ToolTip.SetToolTip(btScreen, Lang.Get("main_tip_snapshot"));
            btScreen.Tag = snapshotTipTimer;
            // Works only while playing. The state object captures the control, ConversionTask and
            // CurrentDuration at click time. The first task hides the tooltip, CaptureSnapshot
            // takes the picture, and the last step, on the UI thread and only after success,
            // reports by whether the returned path exists.
            btScreen.Click += (sender, args) =>
            {
                if (Playing)
                {
                    Task.Factory.StartNew(arg =>
                        {
                            dynamic state = arg;
                            if (state != null && state.Control != null)
                            {
                                ToolTip.Hide(state.Control);
                            }
                        },
                        new { Control = sender as Control, ConversionTask, CurrentDuration })
                        .ContinueWith(task => CaptureSnapshot(task))
                        .ContinueWith(task =>
                            {
                                dynamic result = task.Result;
                                if (result != null && result.Control != null)
                                {
                                    string message = File.Exists(result.Path) ? Lang.Get("snapshot_saved") : Lang.Get("snapshot_failed");
                                    ToolTip.Show(message, result.Control, new Point(80, 2), 1000);

                                    Timer timer = result.Control.Tag as Timer;
                                    if (timer != null)
                                    {
                                        timer.Interval = 1500;
                                        timer.Start();
                                    }
                                }
                            },
                            CancellationToken.None,
                            TaskContinuationOptions.OnlyOnRanToCompletion,
                            TaskScheduler.FromCurrentSynchronizationContext());
                }
            };

            WImageButton btOpen = new WImageButton
            {
                Dock = DockStyle.Fill,
                NormalImage = Images.open_imge_normal,
                DownImage = Images.open_imge_down,
                HoverImage = Images.open_imge_hover,
                DisableImage = Images.open_imge_normal.AlphaImage(51),
            };
            // Creates the snapshot folder if needed, then opens it with the newest file by write
            // time selected; an empty folder passes an array holding a single null.
            btOpen.Click += (sender, args) =>
            {
                Directory.CreateDirectory(Program.AppSettings.SnapshotsDir);
                PathExt.OpenFolderAndSelectFiles(Program.AppSettings.SnapshotsDir, new[]
                {
                    new DirectoryInfo(Program.AppSettings.SnapshotsDir).GetFiles().OrderByDescending(info => info.LastWriteTime).Select(info => info.FullName).FirstOrDefault(),
                });
            };
            panelPlayerAreaButtons.Controls.AddRange(new Control[] { btZoom, btScreen, btOpen });
            panelPage.Controls.Add(panelPlayerAreaButtons, 1, 3);

            WImageTableLayoutPanel panelConvertFunction = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Top,
                ColumnCount = 2,
            };
            panelConvertFunction.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelConvertFunction.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 364));
            panelConvertFunction.MouseDown += WFormBase.OnMouseDownHandler;
            panelConvertFunction.MouseMove += WFormBase.OnMouseMoveHandler;
            panelPage.Controls.Add(panelConvertFunction, 0, 4);
            panelPage.SetColumnSpan(panelConvertFunction, 2);

            WImageTableLayoutPanel panelConvertSettings = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 2,
            };
            panelConvertSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelConvertSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelConvertSettings.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelConvertSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelConvertSettings.MouseDown += WFormBase.OnMouseDownHandler;
            panelConvertSettings.MouseMove += WFormBase.OnMouseMoveHandler;

            WImageTableLayoutPanel panelConvertButtons = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 2,
            };
            panelConvertButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelConvertButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelConvertButtons.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelConvertButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelConvertButtons.MouseDown += WFormBase.OnMouseDownHandler;
            panelConvertButtons.MouseMove += WFormBase.OnMouseMoveHandler;
            panelConvertFunction.Controls.AddRange(new Control[] { panelConvertSettings, panelConvertButtons });

            lblConvertProfile = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(16, 24, 0, 8),
                ForeColor = Color.FromArgb(141, 144, 149),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            lblConvertProfile.MouseDown += WFormBase.OnMouseDownHandler;
            lblConvertProfile.MouseMove += WFormBase.OnMouseMoveHandler;
            panelConvertSettings.Controls.Add(lblConvertProfile, 0, 0);
            lblConvertOutput = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(16, 8, 0, 24),
                ForeColor = Color.FromArgb(141, 144, 149),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            lblConvertOutput.MouseDown += WFormBase.OnMouseDownHandler;
            lblConvertOutput.MouseMove += WFormBase.OnMouseMoveHandler;
            panelConvertSettings.Controls.Add(lblConvertOutput, 0, 1);

            // A label that shows CurProfileString and acts as a drop-down through mouseHandler.
            WImageLabel cbbConvertProfile = new WImageLabel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 22, 0, 6),
                Padding = new Padding(2, 0, 0, 0),
                BackColor = Color.FromArgb(78, 90, 108),
                ForeColor = Color.FromArgb(205, 207, 210),
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                TextAlign = ContentAlignment.MiddleLeft,
                Image = Images.output_normal.GetScaledImage(true),
                ImageAlign = ContentAlignment.MiddleLeft,
            };
            cbbConvertProfile.AddDataBinding(_01 => _01.Text, ConversionParameter.Instance, _01 => _01.CurProfileString, true, DataSourceUpdateMode.Never);
            panelConvertSettings.Controls.Add(cbbConvertProfile, 1, 0);

            WImagePanel btConvertProfileSelect = new WImagePanel
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Bounds = new Rectangle(cbbConvertProfile.Width - 22, 3, 20, 20),
                BackgroundNormalImage = Images.profile_arrow_normal,
                BackgroundHoverImage = Images.profile_arrow_hover,
                BackgroundDownImage = Images.profile_arrow_down,
            };
            cbbConvertProfile.Controls.Add(btConvertProfileSelect);

            // Toggles the profile popup. btConvertProfileSelect.Tag is true and
            // cbbConvertProfile.Tag holds the popup between its Opened and Closed events, so a
            // press while it is open closes it and a press while it is closed builds a new one.
            MouseEventHandler mouseHandler = (sender, args) =>
            {
                if (isBusy())
                {
                    return;
                }

                if (Convert.ToBoolean(btConvertProfileSelect.Tag))
                {
                    if (cbbConvertProfile.Tag is ToolStripDropDown)
                    {
                        ((ToolStripDropDown)cbbConvertProfile.Tag).Close();
                    }
                }
                else
                {
                    PointF dpi, scale;
                    DpiEx.RefreshDpi(sender as Control, out dpi, out scale);

                    // The combo's bounds in form coordinates. The popup is given the combo's width
                    // and, as height, its Top, the space above the combo, since the popup opens
                    // upward.
                    Rectangle rectangle = RectangleToClient(panelConvertFunction.RectangleToScreen(cbbConvertProfile.Bounds));
                    WUCProfile wucProfile = new WUCProfile(new Size(rectangle.Width, rectangle.Top), scale)
                    {
                        Dock = DockStyle.Fill,
                        Padding = new Padding(1),
                        CurProfile = ConversionParameter.Instance.CurProfile,
                    };
                    Size size = wucProfile.DesireSize;
                    wucProfile.Size = size;
                    WPopup dropDown = new WPopup(wucProfile)
                    {
                        ShowingAnimation = PopupAnimations.BottomToTop | PopupAnimations.Slide,
                        HidingAnimation = PopupAnimations.TopToBottom | PopupAnimations.Slide,
                    };
                    dropDown.Opened += (o, eventArgs) =>
                    {
                        btConvertProfileSelect.Tag = true;
                        cbbConvertProfile.Tag = o;
                    };
                    dropDown.Closed += (o, eventArgs) =>
                    {
                        btConvertProfileSelect.Tag = false;
                        cbbConvertProfile.Tag = null;
                    };
                    // The host is painted blue and then filled inside a 1 px inset, so a 1 px blue
                    // frame remains around the list.
                    dropDown.Host.BackColor = Color.FromArgb(28, 163, 233);
                    dropDown.Host.Paint += (o, eventArgs) =>
                    {
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(184, 197, 217)))
                        {
                            checked
                            {
                                eventArgs.Graphics.FillRectangle(brush, 1, 1, ((ToolStripControlHost)o).Width - 2, ((ToolStripControlHost)o).Height - 2);
                            }
                        }
                    };
                    // A close caused by a click on the combo is cancelled, leaving mouseHandler's
                    // own toggle to close the popup without it reopening.
                    dropDown.Closing += (o, eventArgs) =>
                    {
                        eventArgs.Cancel = (eventArgs.CloseReason == ToolStripDropDownCloseReason.AppFocusChange || eventArgs.CloseReason == ToolStripDropDownCloseReason.AppClicked || eventArgs.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
                                           && cbbConvertProfile.Parent.RectangleToScreen(cbbConvertProfile.Bounds).Contains(MousePosition);
                    };
                    wucProfile.Click += (o, eventArgs) =>
                    {
                        WUCProfile wucProfile0 = o as WUCProfile;
                        if (wucProfile0 != null)
                        {
                            // Merge availability is updated before CurProfile changes; a profile
                            // named GIF (any case) turns merge off.
                            EnabledMergeMode(!string.Equals("GIF", wucProfile0.CurProfile.Name, StringComparison.OrdinalIgnoreCase));
                            ConversionParameter.Instance.CurProfile = wucProfile0.CurProfile;
                        }
                        dropDown.Close();
                    };

                    Point point = Point.Empty;
                    if (args != null)
                    {
                        // Horizontal offset centres the popup on the click, clamped between 0 and
                        // combo width - popup width - 2. Example: combo 300, popup 200, click at
                        // 260: 160 is clamped to 98. A popup wider than the combo makes max
                        // negative, and the final min check gives 0.
                        Point point0 = new Point(args.X, args.Y);
                        point0 = cbbConvertProfile.PointToClient(((Control)sender).PointToScreen(point0));
                        int min = 0;
                        int max = checked(cbbConvertProfile.Width - size.Width - 2);
                        point.X = checked(point0.X - (size.Width / 2));
                        if (point.X > max)
                        {
                            point.X = max;
                        }
                        if (point.X < min)
                        {
                            point.X = min;
                        }
                    }
                    dropDown.Show(cbbConvertProfile, point, ToolStripDropDownDirection.AboveRight);
                }
            };
            cbbConvertProfile.MouseDown += mouseHandler;
            btConvertProfileSelect.MouseDown += mouseHandler;

            WImagePanel panelConvertOutput = new WImagePanel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 6, 0, 22),
                BackColor = Color.FromArgb(78, 90, 108),
                BorderColor = Color.FromArgb(57, 67, 80),
                BorderSides = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            };
            panelConvertSettings.Controls.Add(panelConvertOutput, 1, 1);

            WImagePanel btConvertOutput = new WImagePanel
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Bounds = new Rectangle(cbbConvertProfile.Width - 21, 3, 20, 20),
                BackgroundNormalImage = Images.output_normal,
                BackgroundHoverImage = Images.output_hover,
                BackgroundDownImage = Images.output_down,
                Cursor = Cursors.Hand,
            };
            WImageTextBox textBoxOutputDirectory = new WImageTextBox
            {
                ReadOnly = false,
                HideCaret = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Bounds = new Rectangle(new Point(4, 4), new Size(panelConvertOutput.Width - 28, 19)),
                BorderStyle = BorderStyle.None,
                BackColor = Color.FromArgb(78, 90, 108),
                ForeColor = Color.FromArgb(205, 207, 210),
            };
            // Two-way binding: typing updates OutputDirectory on each change.
            textBoxOutputDirectory.AddDataBinding(_01 => _01.Text, ConversionParameter.Instance, _01 => _01.OutputDirectory, true, DataSourceUpdateMode.OnPropertyChanged);
            textBoxOutputDirectory.KeyPress += (sender, args) =>
            {
                // Invalid path characters are discarded as typed; backspace (8) always passes.
                if (args.KeyChar != 8 && Path.GetInvalidPathChars().Contains(args.KeyChar))
                {
                    args.Handled = true;
                }
            };
            // On leaving the box, checks the path: the DirectoryInfo constructor, the permission
            // demand and Create must all succeed, and a folder created only for this test is
            // deleted again. A valid path is saved to settings, ignoring save errors; any failure
            // in the check shows the invalid_directory tip.
            textBoxOutputDirectory.LostFocus += (sender, args) =>
            {
                try
                {
                    DirectoryInfo info = new DirectoryInfo(ConversionParameter.Instance.OutputDirectory);
                    new FileIOPermission(FileIOPermissionAccess.AllAccess, info.FullName).Demand();
                    bool exist = info.Exists;
                    try
                    {
                        info.Create();
                    }
                    finally
                    {
                        if (!exist)
                        {
                            info.Delete();
                        }
                    }

                    try
                    {
                        Program.AppSettings.ConvertOutputDir = ConversionParameter.Instance.OutputDirectory;
                        Program.AppSettings.Save();
                    }
                    catch
                    {
                    }
                }
                catch
                {
                    ToolTip.Show(Lang.Get("invalid_directory"), panelConvertOutput, new Point(0, panelConvertOutput.Height), 2000);
                }
            };
            panelConvertOutput.Click += (sender, args) => textBoxOutputDirectory.Focus();

            // A chosen folder goes to both OutputDirectory and the saved setting, which is written
            // at once.
            btConvertOutput.Click += (sender, args) =>
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog
                                             {
                                                 Description = Lang.Get("select_output_folder"),
                                             };
                if (DialogResult.OK == dialog.ShowDialog(this))
                {
                    ConversionParameter.Instance.OutputDirectory = dialog.SelectedPath;
                    Program.AppSettings.ConvertOutputDir = ConversionParameter.Instance.OutputDirectory;
                    Program.AppSettings.Save();
                }
            };

            panelConvertOutput.Controls.AddRange(new Control[] { textBoxOutputDirectory, btConvertOutput });

            btSetting = new WImageButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(88, lblConvertProfile.Height),
                Margin = new Padding(20, 22, 12, 6),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.MiddleCenter,
            };
            // FormPreset is seeded with the current quality and profile. On OK, merge availability
            // is updated and both values are copied back.
            btSetting.Click += (sender, args) =>
            {
                FormPreset formPreset = new FormPreset
                {
                    Quality = ConversionParameter.Instance.Quality,
                    CurProfile = ConversionParameter.Instance.CurProfile,
                };
                if (formPreset.ShowDialog(this) == DialogResult.OK)
                {
                    EnabledMergeMode(!string.Equals("GIF", formPreset.CurProfile.Name, StringComparison.OrdinalIgnoreCase));
                    ConversionParameter.Instance.Quality = formPreset.Quality;
                    ConversionParameter.Instance.CurProfile = formPreset.CurProfile;
                }
            };
            panelConvertButtons.Controls.Add(btSetting, 0, 0);

            btOpenDir = new WImageButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(88, lblConvertProfile.Height),
                Margin = new Padding(20, 6, 12, 22),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(78, 90, 108),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                DisableForeColor = Color.FromArgb(110, 119, 132),
                TextAlign = ContentAlignment.MiddleCenter,
            };
            // Creating a missing folder is best effort; the folder is opened even when creation
            // failed.
            btOpenDir.Click += (sender, args) =>
            {
                string outputDir = Program.AppSettings.ConvertOutputDir;
                try
                {
                    if (!Directory.Exists(outputDir))
                    {
                        Directory.CreateDirectory(outputDir);
                    }
                }
                catch
                {
                }

                PathExt.OpenFolderAndSelectFiles(outputDir);
            };
            panelConvertButtons.Controls.Add(btOpenDir, 0, 1);

            // Checked means a conversion is running. AutoCheck is off, so the Click handler alone
            // sets it. It starts disabled and ControlAdded and ControlRemoved enable it only while
            // the list has items.
            WImageCheckBoxMainConvert btConvert = new WImageCheckBoxMainConvert
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(8, 18, 18, 18),
                AutoCheck = false,
                NormalForeColor = Color.White,
                DisableForeColor = Color.FromArgb(208, 209, 211),
                NormalImage = Images.icon_convert_large,
                HoverImage = Images.icon_convert_large,
                DisableImage = Images.icon_convert_large.AlphaImage(127),
                NormalImageChecked = Images.stop_large,
                HoverImageChecked = Images.stop_large_hover,
                DisableImageChecked = Images.stop_large.AlphaImage(127),
                Font = GlobalFonts.Font24Bold,
                Disabled = true,
            };
            panelConvertButtons.Controls.Add(btConvert, 1, 0);
            panelConvertButtons.SetRowSpan(btConvert, 2);

            // Locks every input except the Convert button, which doubles as Stop while a
            // conversion runs. The completion continuation calls it with true.
            Action<bool> setColtrolsEnabled = enable =>
            {
                _panelStartAreaPage.Controls.OfType<Control>().ForEach(ctrl => ctrl.Enabled = enable);
                panelStartAreaButtons.Enabled = enable;
                panelPlayerAreaButtons.Enabled = enable;
                panelPlayerControl.Enabled = enable;
                panelConvertOutput.Enabled = enable;
                btConvertProfileSelect.Enabled = enable;
                btAdd.Disabled = !enable;
                btEdit.Disabled = !enable;
                btSetting.Disabled = !enable;
                _btTopFrameDownload.Disabled = !enable;
                _btTopFrameRecord.Disabled = !enable;
                _btTopFrameMV.Disabled = !enable;
            };

            // Refused while files are validating. The output folder must be creatable first: on
            // failure the tip is shown and the path text is selected for editing. With tasks
            // present, an unchecked button starts a conversion and a checked one stops it; with no
            // tasks, it is forced unchecked.
            btConvert.Click += (sender, args) =>
            {
                GC.Collect();
                if (ConversionParameter.Instance.InitializeEvent != null)
                {
                    return;
                }

                try
                {
                    DirectoryInfo info = new DirectoryInfo(ConversionParameter.Instance.OutputDirectory);
                    new FileIOPermission(FileIOPermissionAccess.AllAccess, info.FullName).Demand();
                    info.Create();
                }
                catch
                {
                    ToolTip.Show(Lang.Get("invalid_directory"), panelConvertOutput, new Point(0, panelConvertOutput.Height), 2000);
                    textBoxOutputDirectory.Focus();
                    textBoxOutputDirectory.SelectAll();
                    return;
                }

                CheckBox control = sender as CheckBox;
                if (control != null && !control.AutoCheck)
                {
                    if (ConversionParameter.Instance.ConversionTasks.Count > 0)
                    {
                        if (control.Checked == false)
                        {
                            ConfigFile.Register.Check(this);

                            if (ConversionParameter.Instance.ConvertEvent == null)
                            {
                                control.Checked = true;
                                // Temporary working folder under the output folder, named temp_
                                // plus a 14-digit timestamp from year to second. Creation errors
                                // are ignored, and the folder is deleted recursively at the end of
                                // the run.
                                string tempDir = Path.Combine(ConversionParameter.Instance.OutputDirectory, string.Format("temp_{0:yyyyMMddHHmmss}", DateTimeOffset.Now));
                                try
                                {
                                    DirectoryInfo info = new DirectoryInfo(tempDir);
                                    new FileIOPermission(FileIOPermissionAccess.AllAccess, info.FullName).Demand();
                                    info.Create();
                                }
                                catch
                                {
                                }
                                // One count per task. The wait below ends when the count reaches
                                // zero, which relies on the converter signalling once per task.
                                CountdownEvent convertEvent = new CountdownEvent(ConversionParameter.Instance.ConversionTasks.Count);
                                ConversionParameter.Instance.ConvertEvent = convertEvent;
                                Task.Factory
                                    .StartNew(arg =>
                                            {
                                                if (arg is CountdownEvent)
                                                {
                                                    (arg as CountdownEvent).Wait();
                                                }
                                            },
                                            convertEvent,
                                            CancellationToken.None,
                                            TaskCreationOptions.None,
                                            TaskScheduler.Default)
                                    .ContinueWith(task =>
                                        {
                                            // Runs on the UI thread once every task has signalled.
                                            // Merge applies only with more than one successful
                                            // task, no stop request, chkMerge visible and
                                            // MergeMode on; performed is true only when the merge
                                            // dialog returns OK.
                                            ConversionTask[] conversionTasks = ConversionParameter.Instance.ConversionTasks.Where(conversionTask => conversionTask.State == TaskState.ConvertSuccessful).ToArray();
                                            List<string> destPaths = new List<string>();
                                            bool performed = false;
                                            if (conversionTasks.Length > 1 && !ConversionParameter.Instance.StopConvertingEvent.IsSet && chkMerge.Visible && ConversionParameter.Instance.MergeMode)
                                            {
                                                using (FormWorkerMerge formWorkerMerge = new FormWorkerMerge())
                                                {
                                                    if (performed = formWorkerMerge.ShowDialog(this) == DialogResult.OK)
                                                    {
                                                        destPaths.Add(formWorkerMerge.DestPath);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                conversionTasks.ForEach(conversionTask =>
                                                {
                                                    // Each output is moved from out_file to a
                                                    // destination built by PathExt.GetValidPath from the
                                                    // output folder, the source name and the preset
                                                    // extension. A missing out_file is logged and
                                                    // skipped. If the move fails, the file is copied
                                                    // with overwrite and the source deleted best effort;
                                                    // a failed copy is logged and the path is not
                                                    // reported.
                                                    string path = PathExt.GetValidPath(ConversionParameter.Instance.OutputDirectory, Path.GetFileNameWithoutExtension(conversionTask.ConvertTask.Source.Path), conversionTask.ConvertTask.OutputPreset.Extension);
                                                    FileInfo fileInfo = new FileInfo(conversionTask.ConvertTask.out_file);
                                                    if (!fileInfo.Exists)
                                                    {
                                                        Log.E("out_file NOT Exists: " + path);
                                                        return;
                                                    }
                                                    try
                                                    {
                                                        fileInfo.MoveTo(path);
                                                        destPaths.Add(path);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.W("MoveTo Dest: " + path, ex);
                                                        try
                                                        {
                                                            fileInfo.CopyTo(path, true);
                                                            destPaths.Add(path);
                                                            try
                                                            {
                                                                fileInfo.Delete();
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        catch (Exception ex2)
                                                        {
                                                            Log.E("CopyTo Dest: " + path, ex2);
                                                        }
                                                    }
                                                });
                                            }

                                            try
                                            {
                                                Directory.Delete(tempDir, true);
                                            }
                                            catch
                                            {
                                            }

                                            lblStatus.Text = Lang.Get("ready");

                                            // Completion actions run only when at least one task
                                            // succeeded. A run that was not stopped, with the
                                            // shutdown box checked, shows FormShutdown, and Yes
                                            // sets _forceClose and closes the form. Otherwise the
                                            // optional message is shown, with the merge note added
                                            // only when a merge actually ran.
                                            if (conversionTasks.Length > 0)
                                            {
                                                if (!ConversionParameter.Instance.StopConvertingEvent.IsSet && chkShutdown.Visible && chkShutdown.Checked)
                                                {
                                                    _forceClose = new FormShutdown().ShowDialog(this) == DialogResult.Yes;
                                                    if (_forceClose)
                                                    {
                                                        Close();
                                                    }
                                                }
                                                else if (Program.AppSettings.ConvertPromptOnComplete)
                                                {
                                                    WMessageBox.Show(this, string.Format(Lang.Get("finished_tips"), conversionTasks.Length) + ((chkMerge.Visible && ConversionParameter.Instance.MergeMode && conversionTasks.Length > 1) & performed ? Environment.NewLine + Lang.Get("merge_finished") : string.Empty), Lang.Get("finished"), MessageBoxButtons.OK);
                                                }
                                                if (Program.AppSettings.ConvertOpenOnComplete)
                                                {
                                                    PathExt.OpenFolderAndSelectFiles(Program.AppSettings.ConvertOutputDir, destPaths.ToArray());
                                                }
                                            }

                                            // Controls come back and the button returns to Convert
                                            // whatever the outcome of the run.
                                            setColtrolsEnabled(true);
                                            control.Checked = false;
                                        },
                                        TaskScheduler.FromCurrentSynchronizationContext())
                                    .ContinueWith(task =>
                                        {
                                            var countdownEvent = ConversionParameter.Instance.ConvertEvent;
                                            ConversionParameter.Instance.ConvertEvent = null;
                                            if (countdownEvent != null)
                                            {
                                                countdownEvent.Dispose();
                                            }
                                            ConversionParameter.Instance.StopConvertingEvent.Reset();
                                        });
                                // The completion chain is built before StartConvert, so completion
                                // cannot be missed. Controls are locked and any preview windows
                                // and local playback are stopped before conversion starts with the
                                // temporary folder and the merge flag.
                                setColtrolsEnabled(false);
                                WFormPlayerBase.CloseAllPlaying();
                                Play = null;
                                ConversionParameter.Instance.StartConvert(tempDir, false, chkMerge.Visible && ConversionParameter.Instance.MergeMode);
                                lblStatus.Text = Lang.Get("list_converting");
                            }
                        }
                        else if (!Program.AppSettings.ConvertConfirmOnStop || DialogResult.Yes == WMessageBox.Show(Lang.Get("stop_convert_confirm"), Lang.Get("confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                        {
                            ConversionParameter.Instance.StopAll();
                        }
                    }
                    else
                    {
                        control.CheckState = CheckState.Unchecked;
                    }
                }
            };
            // Caption follows Checked: "stop" while running, otherwise "convert". The
            // language-change handler below repeats this because Format only runs when Checked
            // changes.
            btConvert.AddDataBinding(_01 => _01.Text, btConvert, _01 => _01.Checked, true, DataSourceUpdateMode.Never).Format += (sender, args) =>
            {
                args.Value = Convert.ToBoolean(args.Value) ? Lang.Get("stop") : Lang.Get("convert");
            };
            Lang.CurrentLanguageChanged += (sender, args) => btConvert.InvokeIfRequired(new Action(() => btConvert.Text = btConvert.Checked ? Lang.Get("stop") : Lang.Get("convert")));

            // Wires each new item into the model: its last-selection updates the player preview
            // and enables Edit, its file is locked, its task is appended to ConversionTasks, and
            // validation starts. The progress callback shows the current file in the status bar,
            // and the done callback adds the file to the batch tally.
            _panelStartAreaPage.ControlAdded += (sender, args) =>
            {
                var panel = sender as FlowLayoutPanel;
                if (panel != null)
                {
                    WUCItemTaskConversion control = args.Control as WUCItemTaskConversion;
                    if (control != null)
                    {
                        control.LastSelectedEvent += (o, eventArgs) =>
                        {
                            // Play is nullable, so both null and false count as not playing. While
                            // playing, selecting another item leaves the preview alone.
                            if (Play != true)
                            {
                                WUCItemTaskConversion uc = o as WUCItemTaskConversion;
                                // Only tasks whose State is Valid or a later enum value update the
                                // duration and thumbnail; a missing thumbnail falls back to the
                                // placeholder.
                                if (uc != null && uc.ConversionTask != null && uc.ConversionTask.State >= TaskState.Valid)
                                {
                                    TotalDuration = uc.ConversionTask.Duration;
                                    _player.Image = uc.Thumbnail ?? Images.player_pic;
                                }
                            }
                            btEdit.Disabled = false;
                        };
                        ConversionTask conversionTask = control.ConversionTask;
                        conversionTask.LockFile();
                        ConversionParameter.Instance.ConversionTasks.Add(conversionTask);
                        conversionTask.Validate(
                            (o, eventArgs) => lblStatus.BeginInvokeIfRequired(new Action<string>(arg => lblStatus.Text = $"{Lang.Get("adding_files")}: {arg}"), eventArgs.Data),
                            (o, eventArgs) =>
                            {
                                dynamic data = eventArgs.Data;
                                if (data != null)
                                {
                                    dynamic tag = _panelStartAreaPage.Tag;
                                    if (tag != null)
                                    {
                                        (data.State == TaskState.Valid ? tag.ListSuccessful : tag.ListFailed).Add(data.FilePath);
                                    }
                                }

                                // Signalled after the totals are counted: the last signal lets the
                                // report read them (done comes on a worker thread).
                                if (ConversionParameter.Instance.InitializeEvent != null)
                                {
                                    ConversionParameter.Instance.InitializeEvent.Signal();
                                }
                            });
                    }

                    if (panel.HorizontalScroll.Visible)
                    {
                        panel.PerformLayout();
                    }

                    panel.Refresh();
                    // The Convert button is enabled whenever at least one item exists.
                    btConvert.Disabled = !panel.Controls.OfType<WUCItemTaskConversion>().Any();
                }
                if (CanFocus && !ContainsFocus)
                {
                    Focus();
                }
            };
            // Undoes ControlAdded: unlocks the file, drops the task from ConversionTasks and
            // clears its Converting value. Preview stops if this task was playing, and the player
            // resets if the item was last selected. Then the item is cleaned up and the Convert
            // button is disabled when the list becomes empty.
            _panelStartAreaPage.ControlRemoved += (sender, args) =>
            {
                WUCItemTaskConversion control = args.Control as WUCItemTaskConversion;
                if (control != null)
                {
                    ConversionTask conversionTask = control.ConversionTask;
                    conversionTask.UnLockFile();
                    ConversionParameter.Instance.ConversionTasks.Remove(conversionTask);
                    conversionTask.Converting = null;
                    if (ConversionTask == conversionTask)
                    {
                        Play = null;
                    }
                    if (control.LastSelected)
                    {
                        TotalDuration = TimeSpan.Zero;
                        _player.SizeMode = PictureBoxSizeMode.CenterImage;
                        _player.Image = Images.player_pic;
                        btEdit.Disabled = true;
                    }
                    control.Cleanup();
                }

                var panel = sender as FlowLayoutPanel;
                if (panel != null)
                {
                    if (panel.HorizontalScroll.Visible)
                    {
                        panel.PerformLayout();
                    }

                    panel.Refresh();
                    btConvert.Disabled = !panel.Controls.OfType<WUCItemTaskConversion>().Any();
                }
            };

            // enabledMouseHook is false while the context menu is open so the hooks ignore clicks
            // meant for the menu. itemToDrag is the item under the pointer at the last mouse-down,
            // read when a drag starts.
            bool enabledMouseHook = true;
            WUCItemTaskConversion itemToDrag = null;
            // Emulates enter and leave for items from the global mouse hook, while the form is
            // active. An entered item leaves when the pointer is outside it or outside the panel's
            // client area, for example on its scrolled-out part; entering one item makes any other
            // entered item leave; a pointer over no item makes every entered item leave.
            MouseEventHandler mouseHookerConvertOnMouseMove = (sender, args) =>
            {
                if (IsHandleCreated && !Disposing && !IsDisposed && Active && enabledMouseHook)
                {
                    FlowLayoutPanel panel = _panelStartAreaPage;
                    if (panel != null && panel.IsHandleCreated && !panel.Disposing && !panel.IsDisposed && panel.Visible && panel.Enabled)
                    {
                        // args.Location is in screen coordinates, so it is converted into the
                        // panel's, and later the item's, client space.
                        Point point1 = panel.PointToClient(args.Location);
                        WUCItemTaskConversion uc = panel.GetChildAtPoint(point1) as WUCItemTaskConversion;
                        if (uc != null && uc.IsHandleCreated && !uc.Disposing && !uc.IsDisposed)
                        {
                            bool m1 = uc.ClientRectangle.Contains(uc.PointToClient(args.Location));
                            bool m2 = panel.ClientRectangle.Contains(point1);
                            if (uc.MouseEntered && !(m1 && m2))
                            {
                                uc.InvokeMouseLeave(EventArgs.Empty);
                            }
                            else if (!uc.MouseEntered && m1 && m2)
                            {
                                uc.InvokeMouseEnter(EventArgs.Empty);
                                panel.Controls.OfType<WUCItemTaskConversion>().Where(item => item != uc && item.MouseEntered).ForEach(item => item.InvokeMouseLeave(EventArgs.Empty));
                            }
                        }
                        else
                        {
                            panel.Controls.OfType<WUCItemTaskConversion>().Where(item => item.MouseEntered).ForEach(item => item.InvokeMouseLeave(EventArgs.Empty));
                        }
                    }
                }
            };
            // Records the item under the press as the drag candidate and forwards MouseDown in the
            // item's own coordinates.
            MouseEventHandler mouseHookerConvertOnMouseDown = (sender, args) =>
            {
                if (enabledMouseHook)
                {
                    itemToDrag = null;
                    if (IsHandleCreated && !Disposing && !IsDisposed && Active)
                    {
                        FlowLayoutPanel panel = _panelStartAreaPage;
                        if (panel != null && panel.IsHandleCreated && !panel.Disposing && !panel.IsDisposed && panel.Visible && panel.Enabled)
                        {
                            Point point1 = panel.PointToClient(args.Location);
                            if (panel.ClientRectangle.Contains(point1))
                            {
                                WUCItemTaskConversion uc = panel.GetChildAtPoint(point1) as WUCItemTaskConversion;
                                if (uc != null && uc.IsHandleCreated && !uc.Disposing && !uc.IsDisposed)
                                {
                                    itemToDrag = uc;
                                    Point point2 = uc.PointToClient(args.Location);
                                    if (uc.ClientRectangle.Contains(point2))
                                    {
                                        uc.InvokeMouseDown(new MouseEventArgs(args.Button, args.Clicks, point2.X, point2.Y, args.Delta));
                                    }
                                }
                            }
                        }
                    }

                    // Any press outside the output-path box moves focus to btOpenDir, so the box
                    // loses focus and its LostFocus check runs. This runs even when the form is
                    // not active, as long as the hook is enabled.
                    if (!textBoxOutputDirectory.RectangleToScreen(textBoxOutputDirectory.ClientRectangle).Contains(args.Location))
                    {
                        btOpenDir.Focus();
                    }
                }
            };
            MouseEventHandler mouseHookerConvertOnMouseUp = (sender, args) =>
            {
                if (IsHandleCreated && !Disposing && !IsDisposed && Active && enabledMouseHook)
                {
                    FlowLayoutPanel panel = _panelStartAreaPage;
                    if (panel != null && panel.IsHandleCreated && !panel.Disposing && !panel.IsDisposed && panel.Visible && panel.Enabled)
                    {
                        Point point1 = panel.PointToClient(args.Location);
                        if (panel.ClientRectangle.Contains(point1))
                        {
                            WUCItemTaskConversion uc = panel.GetChildAtPoint(point1) as WUCItemTaskConversion;
                            if (uc != null && uc.IsHandleCreated && !uc.Disposing && !uc.IsDisposed)
                            {
                                Point point2 = uc.PointToClient(args.Location);
                                if (uc.ClientRectangle.Contains(point2))
                                {
                                    uc.InvokeMouseUp(new MouseEventArgs(args.Button, args.Clicks, point2.X, point2.Y, args.Delta));
                                }
                            }

                            // A right click inside the list builds a new context menu, owned by
                            // the form's Components. Entries that need an item are enabled only
                            // when the pointer was over one, which also keeps the open-folder and
                            // information entries from being used with a null item.
                            if (args.Button == MouseButtons.Right)
                            {
                                ContextMenuStrip popupMenu = new ContextMenuStrip(Components)
                                                             {
                                                                 Font = GlobalFonts.Font12Fixed,
                                                             };
                                popupMenu.HandleCreated += (o, eventArgs) =>
                                {
                                    var ctrl = o as ContextMenuStrip;
                                    if (ctrl != null)
                                    {
                                        float dx, dy;
                                        DpiEx.RefreshDpi(ctrl, out dx, out dy);
                                        // Scales the menu font by the DPI factor once the handle
                                        // exists.
                                        ctrl.Font = new Font(ctrl.Font.FontFamily, ctrl.Font.Size * dx, ctrl.Font.Style, ctrl.Font.Unit, ctrl.Font.GdiCharSet);
                                    }
                                };
                                popupMenu.ItemAdded += (o, eventArgs) => eventArgs.Item.ImageScaling = ToolStripItemImageScaling.None;
                                popupMenu.Opened += (o, eventArgs) => enabledMouseHook = false;
                                popupMenu.Closed += (o, eventArgs) => enabledMouseHook = true;
                                popupMenu.Items.AddRange(new ToolStripItem[]
                                                         {
                                                             new ToolStripMenuItem(Lang.Get("preview"), Images.menu_play_pop_normal.GetScaledImage(true), (o, eventArgs) =>
                                                                     {
                                                                         if (uc != null)
                                                                         {
                                                                             uc.InvokePlay();
                                                                         }
                                                                     }) { Enabled = uc != null, },
                                                             new ToolStripMenuItem(Lang.Get("edit"), Images.menu_edit_pop_normal.GetScaledImage(true), (o, eventArgs) => btEdit.PerformClick()) { Enabled = uc != null, },
                                                             new ToolStripSeparator(),
                                                             new ToolStripMenuItem($"{Lang.Get("add_files")}...", Images.menu_add_pop_normal.GetScaledImage(true), (o, eventArgs) => btAdd.PerformClick()),
                                                             new ToolStripMenuItem(Lang.Get("remove_selected"), Images.menu_removeselected_pop_normal.GetScaledImage(true), (o, eventArgs) => btRemove.PerformClick()) { Enabled = panel.Controls.OfType<WUCItemTaskConversion>().Any(item => item.Selected), },
                                                             new ToolStripMenuItem(Lang.Get("clear_task"), Images.menu_cleartasklist_pop_normal.GetScaledImage(true), (o, eventArgs) => btClear.PerformClick()),
                                                             new ToolStripSeparator(),
                                                             new ToolStripMenuItem($"{Lang.Get("menu_open_select")}...", Images.menu_folder_normal.GetScaledImage(true), (o, eventArgs) => PathExt.OpenFolderAndSelectFiles(uc.ConversionTask.FilePath)) { Enabled = uc != null, },
                                                             new ToolStripMenuItem($"{Lang.Get("menu_infomation")}...", Images.menu_source_normal.GetScaledImage(true), (o, eventArgs) =>
                                                                 {
                                                                     using (FormInformation formInformation = new FormInformation(uc.ConversionTask.FilePath))
                                                                     {
                                                                         formInformation.ShowDialog(this);
                                                                     }
                                                                 }) { Enabled = uc != null, },
                                                         });
                                popupMenu.Show(args.Location);
                            }
                        }
                    }
                }
            };
            // Starts an internal drag of the pressed item, carrying its current index, or -1 if it
            // is no longer in the list, under DragIndexFormat. Refused while busy.
            MouseEventHandler mouseHookerConvertOnMouseDragStarted = (sender, args) =>
            {
                if (enabledMouseHook)
                {
                    if (isBusy())
                    {
                        return;
                    }

                    if (itemToDrag != null)
                    {
                        var single = _panelStartAreaPage.Controls.OfType<WUCItemTaskConversion>().Select((item, i) => new { Item = item, Index = i }).FirstOrDefault(item => item.Item == itemToDrag);
                        int oldIndex = single == null ? -1 : single.Index;
                        try
                        {
                            DragDropExt.DoDragDrop(itemToDrag, itemToDrag.PointToClient(args.Location), DragDropEffects.Move, new KeyValuePair<string, object>(DragIndexFormat, oldIndex));
                        }
                        catch
                        {
                        }
                    }
                }
            };

            // Marshals to the UI thread. Only MergeMode is mirrored, into chkMerge.
            PropertyChangedEventHandler conversionParameterOnPropertyChanged = (sender, args) =>
            {
                this.InvokeIfRequired(new Action(() =>
                {
                    ConversionParameter parameter = (ConversionParameter)sender;
                    switch (args.PropertyName)
                    {
                        case nameof(ConversionParameter.MergeMode):
                            chkMerge.Checked = parameter.MergeMode;
                            break;
                    }
                }));
            };

            // The hook is global and outlives this form, so the handlers are removed on
            // FormClosed; otherwise it would keep calling into a closed form.
            Load += (sender, args) =>
            {
                Global.KeyboardMouseHookApp.MouseMove += mouseHookerConvertOnMouseMove;
                Global.KeyboardMouseHookApp.MouseDown += mouseHookerConvertOnMouseDown;
                Global.KeyboardMouseHookApp.MouseUp += mouseHookerConvertOnMouseUp;
                Global.KeyboardMouseHookApp.MouseDragStarted += mouseHookerConvertOnMouseDragStarted;
                ConversionParameter.Instance.PropertyChanged += conversionParameterOnPropertyChanged;
            };
            FormClosed += (sender, args) =>
            {
                Global.KeyboardMouseHookApp.MouseMove -= mouseHookerConvertOnMouseMove;
                Global.KeyboardMouseHookApp.MouseDown -= mouseHookerConvertOnMouseDown;
                Global.KeyboardMouseHookApp.MouseUp -= mouseHookerConvertOnMouseUp;
                Global.KeyboardMouseHookApp.MouseDragStarted -= mouseHookerConvertOnMouseDragStarted;
                ConversionParameter.Instance.PropertyChanged -= conversionParameterOnPropertyChanged;
            };
            // Gives the list focus when the wheel turns over the form, so later wheel messages go
            // to the list.
            this.MouseWheel += (sender, args) =>
            {
                if (_panelStartAreaPage.CanFocus && !_panelStartAreaPage.ContainsFocus)
                {
                    _panelStartAreaPage.Focus();
                }
            };
            // Background loop that waits for batches in Program.CommandLines. TryTake with an
            // infinite timeout blocks until the next batch and the loop ends when it returns
            // false. Errors are swallowed so one bad batch does not end the loop.
            Shown += (_sender, _args) => Task.Factory.StartNew(arg =>
                    {
                        if (Program.CommandLines != null)
                        {
                            try
                            {
                                string[] args;
                                while (Program.CommandLines.TryTake(out args, System.Threading.Timeout.Infinite))
                                {
                                    List<string> filesToAdd = new List<string>();
                                    try
                                    {
                                        IList list = null;
                                        // Each raw argument is passed through Utils.DecryptString
                                        // and split into arguments; both the raw and the decoded
                                        // arguments are parsed, with Union dropping duplicates.
                                        IEnumerable<string> decryptedArgs = args.SelectMany(s => CommUtilities.Utils.DecryptString(s).CommandLineToArgs());
                                        // The AddFile option adds its value and switches on
                                        // collection of bare arguments, so a bare argument before
                                        // the first AddFile is ignored and later ones are added
                                        // too. Surrounding quotes are trimmed and empty values
                                        // skipped; a parse error keeps whatever was already
                                        // collected.
                                        OptionSet os = new OptionSet(false, false)
                                        {
                                            {
                                                "AddFile=", s =>
                                                            {
                                                                s = s.TrimMatchingQuotes();
                                                                list = filesToAdd;
                                                                if (list != null && !string.IsNullOrEmpty(s))
                                                                {
                                                                    list.Add(s);
                                                                }
                                                            }
                                            },
                                            {
                                                "<>",
                                                s =>
                                                {
                                                    s = s.TrimMatchingQuotes();
                                                    if (list != null && !string.IsNullOrEmpty(s))
                                                    {
                                                        list.Add(s);
                                                    }
                                                }
                                            },
                                        };
                                        os.Parse(args.Union(decryptedArgs));
                                    }
                                    catch
                                    {
                                    }

                                    (arg as Control)?.BeginInvokeIfRequired(ConvertAddFiles, new object[] { filesToAdd.ToArray() });
                                }
                            }
                            catch
                            {
                            }
                        }
                    },
                    this,
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    TaskScheduler.Default);

            // Tooltips that no binding refreshes; they are set on Load and again on every language
            // change.
            Action LoadText = () =>
                              {
                                  ToolTip.SetToolTip(btStop, Lang.Get("stop"));
                                  ToolTip.SetToolTip(btZoom, Lang.Get("main_tip_play_max"));
                                  ToolTip.SetToolTip(btScreen, Lang.Get("main_tip_snapshot"));
                                  ToolTip.SetToolTip(btOpen, Lang.Get("main_tip_open_snapshot_dir"));
                              };
            Load += (sender, args) =>
                    {
                        Lang.CurrentLanguageChanged += (_s, _a) => LoadText();
                        LoadText();
                    };

            return panelPage;
        }
    }
}
