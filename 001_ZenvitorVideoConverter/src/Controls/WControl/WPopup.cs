/*
 * Wraps a single control in a borderless, transparent drop-down so that it can be shown as a popup
 * with an optional show and hide animation. The constructor hosts the content in a host item sized
 * to match it. It then keeps the popup's window region in step with the content's region and ties
 * the popup's lifetime to the content's. Opening is cancelled when the content is already
 * disposed. After opening, the popup tries to take the foreground and focuses the content. Each
 * visibility change resolves the chosen animation and passes it to the native window animation
 * call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Windows-Mitteilung mit Unterstützung einer Anzeigeanimation
    /// </summary>
    public class WPopup : ToolStripDropDown
    {
        /// <summary>
        /// Added to the extended style in CreateParams so that showing the popup does not activate
        /// it and take activation away from the window underneath.
        /// </summary>
        private const int WsExNoActivate = 0x08000000;
        /// <summary>
        /// Keeps only the low bits of a PopupAnimations value before it is cast to the native
        /// animation flags in the VisibleChanged handler.
        /// </summary>
        private const uint AnimationFlagsMask = 0xFFFFF;

        private class WToolStripDropDownRenderer : ToolStripProfessionalRenderer
        {
            public WToolStripDropDownRenderer()
            {
                RoundedEdges = true;
            }
        }

         /// <summary>
         /// Auto-sizing is turned off and margin and padding are cleared so the host item stays
         /// exactly the content's size. The drop-down therefore fits the content with no extra
         /// border.
         /// </summary>
         private class WToolStripControlHost : ToolStripControlHost
         {
             public WToolStripControlHost(Control control, string name = null)
                 : base(control, name)
             {
                 AutoSize = false;
                 Font = GlobalFonts.Font12;
                 Margin = Padding = Padding.Empty;
                 Size = control.Size;
             }
         }

        private readonly ToolStripControlHost _host;

        /// <summary>
        ///  Ermitteln von Inhalt
        /// </summary>
        public Control Content { get; private set; }

        /// <summary>
        /// Erhalten oder Einstellen der Ausgangsanimation
        /// </summary>
        public PopupAnimations ShowingAnimation { get; set; }

        /// <summary>
        /// Erhalten oder Einstellen von Stopanimation
        /// </summary>
        public PopupAnimations HidingAnimation { get; set; }

        /// <summary>
        /// Erhalten oder Einstellen Animation Dauer (Millisekunden)
        /// </summary>
        public int AnimationDuration { get; set; }

        /// <summary>
        /// Ermitteln Bedienfeld Inhalt
        /// </summary>
        public ToolStripControlHost Host
        {
            get { return _host; }
        }

        /// <summary>
        /// Ermitteln oder Einstellen Komponenten
        /// </summary>
        protected IContainer Components {get; private set;}

      

        /// <summary>
        /// Holen oder Einstellen, ob Fokushinweise angezeigt
        /// </summary>
        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        /// <summary>
        /// Initialisieren einer neuen Instanz der Klasse
        /// </summary>
        /// <param name="content"></param>
        public WPopup(Control content)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            Content = content;
            // Owned container that is disposed together with the popup in Dispose(bool).
            Components = new Container();
            ShowingAnimation = PopupAnimations.SystemDefault;
            HidingAnimation = PopupAnimations.SystemDefault;
            AnimationDuration = 100;

            Font = GlobalFonts.Font12;
            DoubleBuffered = ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);

            Margin = Padding = Padding.Empty;
            // A transparent background with no drop shadow lets the copied region and the
            // content's own painting define what is visible.
            BackColor = ForeColor = Color.Transparent;
            DropShadowEnabled = false;
            AllowTransparency = true;
            Renderer = new WToolStripDropDownRenderer();
            _host = new WToolStripControlHost(content);
            Items.Add(Host);

            // Copies the sender's region onto the popup so the popup has the same shape as the
            // content. A clone is taken so the popup owns its own Region object, and the previous
            // popup region is disposed only after it has been replaced.
            EventHandler onRegionChanged = (sender, args) =>
                {
                    var region = Region;
                    var control = sender as Control;
                    if (control != null)
                    {
                        Region = control.Region != null ? control.Region.Clone() : null;
                    }
                    if (region != null) region.Dispose();
                };

            // Applies the content's current region once, before any RegionChanged event has fired.
            onRegionChanged(Content, EventArgs.Empty);
            content.RegionChanged += onRegionChanged;

            // Disposing the content also disposes the popup, because the popup has nothing left to
            // show.
            content.Disposed += (sender, e) =>
                {
                    Content = null;
                    Dispose();
                };

            Opening += (sender, args) =>
                {
                    // Opening a popup whose content is being or has been disposed is cancelled
                    // instead of showing an empty host.
                    if (Content.IsDisposed || Content.Disposing)
                    {
                        args.Cancel = true;
                        return;
                    }
                    onRegionChanged(Content, EventArgs.Empty);
                };
            Opened += (sender, args) =>
                {
                    try
                    {
                        // Any exception from the native foreground call is swallowed, so the focus
                        // step below still runs.
                        NativeMethods.SetForegroundWindow((Control)sender);
                    }
                    catch { }
                    if (content.CanFocus && !content.ContainsFocus)
                        content.Focus();
                };           
           

            VisibleChanged += (sender, args) =>
                {
                    // Returns early when the animation for the current direction is None. Without
                    // parentheses, && binds tighter than ||, so each side tests one direction.
                    if (Visible && ShowingAnimation == PopupAnimations.None || !Visible && HidingAnimation == PopupAnimations.None)
                        return;
                    var animation = Visible ? ShowingAnimation : HidingAnimation;
                    // SystemDefault follows the system menu settings. With menu animation on and
                    // fade on, it becomes Blend. With fade off, it becomes Slide|TopToBottom when
                    // showing and Slide|BottomToTop when hiding. With menu animation off, it
                    // becomes None.
                    if (animation == PopupAnimations.SystemDefault)
                        if (SystemInformation.IsMenuAnimationEnabled)
                            if (SystemInformation.IsMenuFadeEnabled)
                                animation = PopupAnimations.Blend;
                            else animation = Visible ? PopupAnimations.Slide | PopupAnimations.TopToBottom : PopupAnimations.Slide | PopupAnimations.BottomToTop;
                        else animation = PopupAnimations.None;
                    // Without any of the Center, Slide, Blend or Roll bits there is nothing to
                    // animate, which includes a SystemDefault that resolved to None.
                    if ((animation & (PopupAnimations.Center | PopupAnimations.Slide | PopupAnimations.Blend | PopupAnimations.Roll)) == 0)
                        return;

                    // Only a showing popup is made topmost, and this happens before the animation
                    // runs.
                    if (Visible)
                        NativeMethods.SetTopMost((Control)sender);
                    
                    
                     
                    // When hiding, the Hide flag is combined with the masked animation bits.
                    NativeMethods.AnimateWindow((Control) sender, AnimationDuration,
                        (Visible ? 0 : NativeMethods.AnimateWindows.Hide)
                                | (NativeMethods.AnimateWindows) ((uint) animation & AnimationFlagsMask));
                };
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var parameter = base.CreateParams;
                parameter.ExStyle |= WsExNoActivate;
                return parameter;
            }
        }

         /// <summary>
         /// Freigegeben nicht verwendeten Ressourcen
         /// </summary>
         /// <param name="disposing"></param>
         protected override void Dispose(bool disposing)
         {
             // The component container is released only on an explicit dispose, and not during
             // finalization.
             if (disposing && Components != null) Components.Dispose();

             base.Dispose(disposing);
         }        

    }
}
