/*
 * Edits a time offset held in milliseconds but shown as seconds with one decimal. It steps by 100
 * ms within -10000..10000 ms and shows a signed sync hint as its tooltip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure.Extension;
using System.Globalization;

namespace Zenvitor.VideoConverter.WControl
{
    internal class WUCUpDownTimeDelay : Controls.WControl.WUCUpDown<long>
    {
        public WUCUpDownTimeDelay() : this(new PointF()) { }

        public WUCUpDownTimeDelay(PointF scale) : base(scale)
        {
            Orientation = Orientation.Horizontal;
            SetValueOnTextChanged = true;
            Increment = 100;  // 每次增加量
            Value = 0;   // 初始值
            MinValue = -10000;  // 最小值
            MaxValue = 10000;    // 最大值
        }

        /// <summary>
        /// The tooltip is removed at zero; otherwise the sign picks the message and the absolute
        /// seconds fill it, so -1500 shows 1.5.
        /// </summary>
        protected override void SetValue(long val)
        {
            base.SetValue(val);
            var time = TimeSpan.FromMilliseconds(Value);
            ToolTip.SetToolTip(TextBoxContent, Value == 0 ? null : string.Format(Lang.Get(Value < 0 ? "synchronize_tip_negative" : "synchronize_tip_positive"), $@" {Math.Abs(time.TotalSeconds):F1} "));
        }

        /// <summary>
        /// 1500 ms formats as 1.5, with a dot whatever the culture.
        /// </summary>
        protected override string Format(long value)
        {
            var time = TimeSpan.FromMilliseconds(value);
            return string.Format(CultureInfo.InvariantCulture, "{0:F1}", time.TotalSeconds);
        }

        /// <summary>
        /// Reads seconds with the invariant culture, so 1.25 gives 1250. Text that cannot be
        /// parsed, or whose value overflows long, gives 0; empty text goes to the base parser.
        /// </summary>
        protected override long Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return base.Parse(text);
            }

            long ret = 0;

            try
            {
                double temp;
                if (Double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out temp))
                {
                    ret = Convert.ToInt64(temp * 1000);
                }

            }
            catch { }

            return ret;
        }

        protected override long Truncate(long value)
        {
            // Integer division truncates toward zero to a multiple of 100: 1250 gives 1200 and
            // -150 gives -100.
            return base.Truncate(value) / 100 * 100;
        }

        /// <summary>
        /// Allows only backspace, minus, dot and digits; where the minus or dot is placed is not
        /// checked here.
        /// </summary>
        protected override bool KeyPressCanUse(char keyChar)
        {
            switch (keyChar)
            {
                case (char)Keys.Back:
                case '-':
                case '.':
                    return true;
                default:
                    return keyChar.BetweenOrEqual('0', '9');
            }
        }
    }
}
