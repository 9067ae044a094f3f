/*
 * Hosts a single control inside a borderless, transparent drop-down that does not take activation
 * when shown, and animates the window as it appears and disappears. The constructor wires
 * everything together. The content is wrapped in a fixed-size host item, and the popup's region is
 * kept in step with the content's region. Handlers on Opening, Opened and VisibleChanged cancel
 * opening for disposed content, bring the window forward and focus the content, then pick and run
 * the animation. Disposing the content disposes the popup too.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.NativeMethod;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    //Reference：http://www.codeproject.com/Articles/515164/Quick-Tip-How-to-Create-Non-Focusable-ToolStripDro

    public class WPopup : ToolStripDropDown
    {
        #region Fields

        /// <summary>
        /// Item that carries Content; it is created once in the constructor and added as the
        /// popup's only item.
        /// </summary>
        private readonly ToolStripControlHost _host;

        #endregion

        #region Properties

        public Control Content { get; private set; }

        /// <summary>
        /// A value of zero for either animation property skips animating that direction.
        /// SystemDefault is resolved from the system menu settings each time visibility changes.
        /// </summary>
        public PopupAnimations ShowingAnimation { get; set; }
        public PopupAnimations HidingAnimation { get; set; }

        /// <summary>
        /// Duration in milliseconds passed to the native window animation; it defaults to 100.
        /// </summary>
        public int AnimationDuration { get; set; }

        public ToolStripControlHost Host
        {
            get { return _host; }
        }

        /// <summary>
        /// Container that Dispose(bool) disposes together with the popup.
        /// </summary>
        protected IContainer Components { get; private set; }


        /// <summary>
        /// Returning false suppresses focus rectangles on the hosted content.
        /// </summary>
        protected override bool ShowFocusCues
        {
            get { return false; }
        }
        #endregion

        #region Constructors

        public WPopup(Control content)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            Content = content;
            Components = new Container();
            ShowingAnimation = PopupAnimations.SystemDefault;
            HidingAnimation = PopupAnimations.SystemDefault;
            AnimationDuration = 100;//ms

            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = System.Drawing.Color.Transparent;
            DropShadowEnabled = false;
            AllowTransparency = true;
            Renderer = new WToolStripDropDownRenderer();

            // The host is sized to the content at this moment and has AutoSize off, so later
            // changes to the content's size do not resize it.
            _host = new WToolStripControlHost(content);
            Items.Add(Host);

            #region AlignPopupRegion 容器变化后 调整popup尺寸

            // Copies the sender's region onto the popup, or clears it when the sender has none, so
            // the popup takes the content's shape. A clone is used so the two controls never share
            // one Region object. The popup's previous region is disposed only after the new one is
            // assigned.
            var onControlRegionChanged = new EventHandler((sender, args) =>
                                                              {
                                                                  var region = Region;

                                                                  var c = sender as Control;
                                                                  if (c != null)
                                                                  {
                                                                      Region = c.Region != null ? c.Region.Clone() : null;
                                                                  }
                                                                  if (region != null)
                                                                  {
                                                                      region.Dispose();
                                                                  }
                                                              });
            // Applies the content's current region once, before any change event arrives.
            onControlRegionChanged(Content, EventArgs.Empty);

            Content.RegionChanged += onControlRegionChanged;
            // Disposing the content clears Content and disposes the popup, so the popup does not
            // outlive what it shows.
            Content.Disposed += (sender, e) =>
                                    {
                                        Content = null;
                                        Dispose();
                                    };

            #endregion

            Opening += (sender, args) =>
                           {
                               // Opening is cancelled when the content is gone or going; otherwise
                               // the region is synced again just before showing.
                               if (Content.IsDisposed || Content.Disposing)
                               {
                                   args.Cancel = true;
                                   return;
                               }
                               onControlRegionChanged(Content, EventArgs.Empty);
                           };
            Opened += (sender, args) =>
                          {
                              try
                              {
                                  // Failures from bringing the window forward are swallowed, so
                                  // the focusing step below still runs.
                                  NativeMethods.SetForegroundWindow(sender as Control);
                              }
                              catch
                              {
                                  // ignored
                              }
                              // Focus moves only when the content can take it and does not already
                              // hold it, so an inner child that owns focus keeps it.
                              if (content.CanFocus && !content.ContainsFocus)
                              {
                                  content.Focus();
                              }
                          };
            VisibleChanged += (sender, args) =>
                                  {
                                      // Operator precedence makes this (visible and showing value
                                      // zero) or (hidden and hiding value zero).
                                      if (Visible == true && ShowingAnimation == 0 || Visible == false && HidingAnimation == 0)
                                      {
                                          return;
                                      }

                                      PopupAnimations animation = Visible ? ShowingAnimation : HidingAnimation;
                                      // Example: with menu animation and fade both on,
                                      // SystemDefault becomes Blend. With animation on but fade
                                      // off, showing slides top to bottom and hiding slides bottom
                                      // to top. With animation off it becomes None, which the next
                                      // check turns into an early return.
                                      if (animation == PopupAnimations.SystemDefault)
                                      {
                                          if (SystemInformation.IsMenuAnimationEnabled)
                                          {
                                              if (SystemInformation.IsMenuFadeEnabled)
                                              {
                                                  animation = PopupAnimations.Blend;
                                              }
                                              else
                                              {
                                                  animation = PopupAnimations.Slide | (Visible ? PopupAnimations.TopToBottom : PopupAnimations.BottomToTop);
                                              }
                                          }
                                          else
                                          {
                                              animation = PopupAnimations.None;
                                          }
                                      }
                                      // Continues only if at least one of the four effect flags is
                                      // set.
                                      if ((animation & (PopupAnimations.Center | PopupAnimations.Slide | PopupAnimations.Blend | PopupAnimations.Roll)) == 0)
                                      {
                                          return;
                                      }
                                    if(Visible)
                                    {
                                        // The window is made topmost before it animates, and only
                                        // when it is appearing.
                                        NativeMethods.SetTopMost(sender as Control);
                                    }
                                      // The Hide flag is added when disappearing, and the
                                      // animation value is masked to its low 20 bits before being
                                      // cast to the native flag type.
                                      NativeMethods.AnimateWindow(sender as Control, AnimationDuration,
                                                         (Visible ? 0 : NativeMethods.AnimateWindows.Hide)
                                                         | (NativeMethods.AnimateWindows)((uint)animation & 0x000FFFFFU));
                                  };


        }

        #endregion

        #region Overrides


        protected override CreateParams CreateParams
        {
            get
            {
                // Starts from the base parameters so the drop-down's own styles are kept, and only
                // ORs in the extra bit.
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= unchecked((int)0x08000000);//WS_EX_NOACTIVATE 不激活窗口
                return cp;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit dispose; the base class then
            // releases the window.
            if (disposing && Components != null)
            {
                Components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Types

        /// <summary>
        /// Professional renderer with rounded edges turned on, installed as the popup's renderer.
        /// </summary>
        private class WToolStripDropDownRenderer : ToolStripProfessionalRenderer
        {
            public WToolStripDropDownRenderer()
            {
                RoundedEdges = true;
            }
        }

        private class WToolStripControlHost : ToolStripControlHost
        {
            public WToolStripControlHost(Control control, string name = null)
                : base(control, name)
            {
                base.AutoSize = false;
                base.Font = GlobalFonts.Font12;
                base.Margin = base.Padding = Padding.Empty;
                base.Size = control.Size;
            }
        }

        #endregion
    }
}
