/*
 * Tests that pressing Enter in the number box turns the typed text into the value. The subclass
 * exposes the protected text box. TypeAndEnter creates the control, sets the text, and invokes the
 * protected Control.OnKeyPress on the box through reflection with a carriage return, which raises
 * the box's KeyPress event the way a real Enter key would. The control reads its value back after
 * that.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zenvitor.VideoConverter.Controls.WControl;

namespace Zenvitor.Tests.Controls
{
    /// <summary>
    /// The number box (004 WUCUpDown) takes typed text when Enter is pressed in its text box:
    /// the text is evaluated as arithmetic and the result is kept within MinValue..MaxValue.
    /// </summary>
    public class WUCUpDownTests
    {
        private class IntUpDown : WUCUpDown<int>
        {
            public TextBox Box
            {
                get { return TextBoxContent; }
            }
        }

        private static int TypeAndEnter(string text)
        {
            using (var upDown = new IntUpDown { MinValue = 0, MaxValue = 100 })
            {
                // This creates the control's handles before the text is set and the key is raised.
                upDown.CreateControl();
                upDown.Box.Text = text;
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(upDown.Box, new object[] { new KeyPressEventArgs('\r') });
                // The value after Enter, already kept within the 0..100 range set above.
                return upDown.Value;
            }
        }

        [Fact]
        public void Enter_EvaluatesTheTypedArithmetic()
        {
            Assert.Equal(60, TypeAndEnter("2*30"));
        }

        [Fact]
        public void Enter_ClampsToTheRange()
        {
            // 500 is above MaxValue, so it gives 100. -7 is below MinValue, so it gives 0.
            Assert.Equal(100, TypeAndEnter("500"));
            Assert.Equal(0, TypeAndEnter("-7"));
        }

        [Fact]
        public void Enter_TextThatIsNoNumber_GivesZero()
        {
            using (var upDown = new IntUpDown { MinValue = -10, MaxValue = 100 })
            {
                upDown.CreateControl();
                // MinValue is -10 here, so 0 lies inside the range. A result of 0 then comes from
                // text that is no number, not from clamping, and the earlier 42 is not kept
                // either.
                upDown.Value = 42;
                upDown.Box.Text = "abc";
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(upDown.Box, new object[] { new KeyPressEventArgs('\r') });

                Assert.Equal(0, upDown.Value);
            }
        }
    }
}
