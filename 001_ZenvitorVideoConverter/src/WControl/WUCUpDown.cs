/*
 * Concrete spin-box controls built on the generic WUCUpDown base, one for each value type. The
 * int, long and double versions turn on SetValueOnTextChanged. The double and time versions
 * override how a value is shown as text, read back from text and trimmed, and which typed keys are
 * accepted. The time version keeps milliseconds in a long and shows them as hours, minutes,
 * seconds and milliseconds. Each parameterless constructor passes a default scale to the
 * constructor that takes a scale.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.WControl
{
    /// <summary>
    /// WUp/Down 控件。
    /// </summary>
    internal class WUCUpDownInt : WUCUpDown<int>
    {
        public WUCUpDownInt()
            : this(default(PointF))
        {
        }

        public WUCUpDownInt(PointF scale)
            : base(scale)
        {
            SetValueOnTextChanged = true;
        }
    }

    internal class WUCUpDownLong : WUCUpDown<long>
    {
        public WUCUpDownLong()
            : this(default(PointF))
        {
        }

        public WUCUpDownLong(PointF scale)
            : base(scale)
        {
            SetValueOnTextChanged = true;
        }
    }

    internal class WUCUpDownDouble : WUCUpDown<double>
    {
        public WUCUpDownDouble()
            : this(default(PointF))
        {
        }

        public WUCUpDownDouble(PointF scale)
            : base(scale)
        {
            SetValueOnTextChanged = true;
        }

        /// <summary>
        /// 小数位数。
        /// </summary>
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// Builds a format such as "{0:F2}" from DecimalPlaces passed through EnsureRange(0, 10),
        /// and formats with the invariant culture so the separator is '.'. With 2 places, 3.14159
        /// becomes "3.14".
        /// </summary>
        protected override string Format(double value)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, string.Format("{{0:F{0}}}", DecimalPlaces.EnsureRange(0, 10)), value);
        }

        /// <summary>
        /// Empty text is left to the base. Other text is read with NumberStyles.Any in the
        /// invariant culture, so "1,234.5" gives 1234.5, and text that cannot be read gives 0.
        /// </summary>
        protected override double Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return base.Parse(text);
            }

            var result = 0D;
            try
            {
                double d;
                if (double.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d))
                {
                    result = d;
                }
            }
            catch { }
            return result;
        }

        protected override double Truncate(double value)
        {
            // Math.Round without a MidpointRounding rounds half to even, so with 0 places 2.5
            // becomes 2 and 3.5 becomes 4.
            return Math.Round(base.Truncate(value), DecimalPlaces.EnsureRange(0, 10));
        }

        protected override bool KeyPressCanUse(char keyChar)
        {
            // Keys are filtered one at a time, so text such as "1.2.3" can still be typed; Parse
            // then returns 0 for it.
            return (keyChar == '\b' ||
                keyChar == '-' ||
                keyChar == '.' ||
                keyChar.BetweenOrEqual('0', '9'));
        }
    }

    internal class WUCUpDownTime : WUCUpDown<long>
    {
        public WUCUpDownTime()
            : this(default(PointF))
        {
        }

        public WUCUpDownTime(PointF scale)
            : base(scale)
        {
            // Defaults are steps of 100 ms within 0 to 1000 ms; callers set wider limits for
            // longer times.
            Increment = 100;
            Value = 0;
            MinValue = 0;
            MaxValue = 1000;
        }

        protected override string Format(long value)
        {
            var span = TimeSpan.FromMilliseconds(value);
            // Hours come from TotalHours, so spans longer than a day stay in the hour field. For
            // example, 3723004 ms shows as "01:02:03.004", and 90000000 ms (25 h) shows as
            // "25:00:00.000".
            return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", checked((int)span.TotalHours), span.Minutes, span.Seconds, span.Milliseconds);
        }

        /// <summary>
        /// Splits on ':' and '.' only, with empty pieces dropped, so the number of pieces decides
        /// their meaning. Any overflow in the checked arithmetic is caught, and the result then
        /// stays 0.
        /// </summary>
        protected override long Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return base.Parse(text);
            }

            long result = 0;
            try
            {
                var strs = text.Split(":.".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                switch (strs.Length)
                {
                    // One piece is whole seconds, so "90" gives 90000. If the piece cannot be
                    // read, the result stays 0.
                    case 1:
                        long tmp1;
                        if (long.TryParse(strs[0].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp1))
                        {
                            result = checked(tmp1 * 1000L);
                        }
                        break;
                    // Two pieces are minutes and seconds, and each unreadable piece counts as 0.
                    // "1:30" gives 90000, and "1.5" gives 65000 because '.' also splits.
                    case 2:
                        long tmp2;
                        if (!long.TryParse(strs[0].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp2))
                        {
                            tmp2 = 0L;
                        }
                        long tmp3;
                        if (!long.TryParse(strs[1].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp3))
                        {
                            tmp3 = 0L;
                        }
                        result = checked((tmp2 * 60L + tmp3) * 1000L);
                        break;
                    // Three pieces are hours, minutes and seconds, so "1:02:03" gives 3723000.
                    case 3:
                        long tmp4;
                        if (!long.TryParse(strs[0].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp4))
                        {
                            tmp4 = 0L;
                        }
                        long tmp5;
                        if (!long.TryParse(strs[1].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp5))
                        {
                            tmp5 = 0L;
                        }
                        long tmp6;
                        if (!long.TryParse(strs[2].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp6))
                        {
                            tmp6 = 0L;
                        }
                        result = checked((tmp4 * 3600L + tmp5 * 60L + tmp6) * 1000L);
                        break;
                    // Four or more pieces use only the first four and add the fourth as raw
                    // milliseconds. "01:02:03.004" gives 3723004, and so does "01:02:03.4", not
                    // 3723400.
                    default:
                        long tmp7;
                        if (!long.TryParse(strs[0].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp7))
                        {
                            tmp7 = 0L;
                        }
                        long tmp8;
                        if (!long.TryParse(strs[1].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp8))
                        {
                            tmp8 = 0L;
                        }
                        long tmp9;
                        if (!long.TryParse(strs[2].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp9))
                        {
                            tmp9 = 0L;
                        }
                        long tmp10;
                        if (!long.TryParse(strs[3].Eval() as string, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tmp10))
                        {
                            tmp10 = 0L;
                        }
                        result = checked((tmp7 * 3600L + tmp8 * 60L + tmp9) * 1000L + tmp10);
                        break;
                    // Text made only of separators leaves no pieces and returns 0.
                    case 0:
                        break;
                }
            }
            catch
            { }
            return result;
        }

        protected override bool KeyPressCanUse(char keyChar)
        {
            // Unlike in the double control, '-' and '.' are not accepted from the keyboard.
            return (keyChar == '\b' ||
                keyChar == ':' ||
                keyChar.BetweenOrEqual('0', '9'));
        }
    }
}
