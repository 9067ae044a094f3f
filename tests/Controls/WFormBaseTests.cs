/*
 * Tests the drag handling of the frameless window by placing the real cursor and then calling the
 * static mouse-down and mouse-move handlers directly, as a panel would. Each test places a form at
 * a fixed screen rectangle, docks a panel over it, shows it and pumps messages so its bounds are
 * settled before the drag. The events carry zero coordinates, so the expected moves and sizes
 * depend only on how far the cursor travels between the two calls.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.Tests.Controls
{
    /// <summary>
    /// The windows have no system frame: the panels hand their mouse-down and mouse-move to
    /// WFormBase.OnMouseDownHandler/OnMouseMoveHandler, which move the window, or resize a sizable
    /// one from its edges.
    /// </summary>
    public class WFormBaseTests
    {
        /// <summary>
        /// The press is sent at 'from' and the move at 'to', in the same order as a real drag. The
        /// travel between the two cursor positions is what the handlers act on.
        /// </summary>
        private static void Drag(Control control, Point from, Point to)
        {
            Cursor.Position = from;
            WFormBase.OnMouseDownHandler(control, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Cursor.Position = to;
            WFormBase.OnMouseMoveHandler(control, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
        }

        [Fact]
        public void ShownWindow_IsActive_WithAnOverlayShownOverIt()
        {
            // A manual start position makes the form keep the given Bounds when shown, instead of
            // letting the platform choose where it goes.
            using (var form = new WFormBase { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 100, 300, 200) })
            {
                var panel = new WImagePanel { Dock = DockStyle.Fill };
                form.Controls.Add(panel);
                form.Show();
                // The overlay is a separate window shown over the panel. The assertion checks that
                // showing it does not take activation away from the form.
                using (var overlay = new PlayerMask(panel))
                {
                    overlay.Show();
                    Application.DoEvents();

                    // What the Convert list's mouse handlers ask before they act.
                    Assert.True(form.Active);
                }
            }
        }

        [Fact]
        public void DragOnAPanel_MovesTheWindowByTheMouseTravel()
        {
            using (var form = new WFormBase { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 100, 300, 200) })
            {
                var panel = new WImagePanel { Dock = DockStyle.Fill };
                form.Controls.Add(panel);
                form.Show();
                Application.DoEvents();
                var start = form.Location;

                // Worked example: if start is (100,100), the press is at (150,150) and the move at
                // (170,160). The travel is (20,10), so the form should end up at (120,110) with
                // its size unchanged.
                Drag(panel, new Point(start.X + 50, start.Y + 50), new Point(start.X + 70, start.Y + 60));

                Assert.Equal(new Point(start.X + 20, start.Y + 10), form.Location);
                Assert.Equal(new Size(300, 200), form.Size);
            }
        }

        [Fact]
        public void DragOnTheBottomRightEdge_ResizesASizableWindow_ButNotAFixedOne()
        {
            using (var form = new WFormBase { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 100, 300, 200) })
            {
                var panel = new WImagePanel { Dock = DockStyle.Fill };
                form.Controls.Add(panel);
                form.Show();
                Application.DoEvents();
                var bounds = form.Bounds;
                // The last pixel inside the bottom-right corner, so the press lands on the edge
                // and not on the inside of the panel.
                var corner = new Point(bounds.Right - 1, bounds.Bottom - 1);

                Drag(panel, corner, new Point(corner.X + 40, corner.Y + 30));
                // The location stays the same and the size grows by the travel: 300+40 by 200+30
                // gives 340x230.
                Assert.Equal(new Rectangle(bounds.Location, new Size(340, 230)), form.Bounds);

                // With a fixed border the same edge drag only moves the window. The expected
                // rectangle is shifted by (40,30) and keeps the 340x230 size from the first drag.
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                bounds = form.Bounds;
                corner = new Point(bounds.Right - 1, bounds.Bottom - 1);
                Drag(panel, corner, new Point(corner.X + 40, corner.Y + 30));
                Assert.Equal(new Rectangle(bounds.X + 40, bounds.Y + 30, 340, 230), form.Bounds);
            }
        }
    }
}
