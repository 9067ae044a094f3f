/*
 * Tests how a click on the bar becomes a value, and how SetValue differs from setting Value. A
 * nested subclass exposes the protected mouse handlers, so a press can be fed at a point inside
 * SliderRectangle without a real mouse. A horizontal bar counts from the left of the track and a
 * vertical one from its bottom. Without JumpToMouse a click moves the value by one ChangeLarge
 * instead.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.Tests.Controls
{
    /// <summary>
    /// The play and volume bars (004 WImageTrackBar on gTrackBar): a click on the track seeks to
    /// the value under the mouse, and a position reported by the player moves the bar without
    /// raising ValueChanged (which would seek again).
    /// </summary>
    public class WImageTrackBarTests
    {
        /// <summary>
        /// Press sends a down and then an up at the same point: a click with no drag in between.
        /// </summary>
        private class ClickableTrackBar : WImageTrackBar
        {
            public void Press(Point point)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
            }
        }

        [Fact]
        public void Click_WithJumpToMouse_SetsTheValueUnderTheMouse()
        {
            // The track width w comes from the 424-pixel control, and quarter is w/4 with integer
            // division.
            using (var bar = new ClickableTrackBar { Size = new Size(424, 24), JumpToMouse = true, MaxValue = 60000 })
            {
                var changed = 0;
                bar.ValueChanged += (sender, args) => changed++;
                var track = bar.SliderRectangle;
                var quarter = track.Width / 4;

                bar.Press(new Point(track.Left + quarter, track.Top + track.Height / 2));

                // About a quarter of 60000; exactly 15000 where the track width divides by 4.
                Assert.Equal((int)System.Math.Round(quarter * 60000.0 / track.Width), bar.Value);
                // The range covers track widths that 4 does not divide. Example: w=410 gives
                // quarter 102, and 102*60000/410 = 14926.8, which rounds to 14927.
                Assert.InRange(bar.Value, 14800, 15000);
                // A whole click, down plus up, raises ValueChanged exactly once.
                Assert.Equal(1, changed);
            }
        }

        [Fact]
        public void Click_Vertical_CountsFromTheBottom()
        {
            using (var bar = new ClickableTrackBar { Orientation = Orientation.Vertical, Size = new Size(20, 112), JumpToMouse = true, MaxValue = 100 })
            {
                var track = bar.SliderRectangle;

                // The point sits three quarters of the track height above its bottom. On a 0..100
                // bar that should read 75.
                bar.Press(new Point(track.Left + track.Width / 2, track.Bottom - track.Height * 3 / 4));

                Assert.Equal(75, bar.Value);
            }
        }

        [Fact]
        public void Click_WithoutJumpToMouse_StepsByChangeLargeTowardsTheMouse()
        {
            using (var bar = new ClickableTrackBar { Size = new Size(424, 24), MaxValue = 1000, ChangeLarge = 100 })
            {
                var track = bar.SliderRectangle;

                // The click is near the right end, far past the handle at 0. It still moves the
                // value by only one ChangeLarge, from 0 to 100.
                bar.Press(new Point(track.Right - 2, track.Top + track.Height / 2));

                Assert.Equal(100, bar.Value);
            }
        }

        [Fact]
        public void SetValue_MovesTheBarWithoutValueChanged_AndKeepsItInRange()
        {
            using (var bar = new ClickableTrackBar { MaxValue = 1000 })
            {
                var changed = 0;
                bar.ValueChanged += (sender, args) => changed++;

                // SetValue is the path for positions reported by the player. The value 5000 is
                // clamped to MaxValue 1000, and neither call raises ValueChanged.
                bar.SetValue(400);
                Assert.Equal(400, bar.Value);
                bar.SetValue(5000);
                Assert.Equal(1000, bar.Value);
                Assert.Equal(0, changed);
            }
        }
    }
}
