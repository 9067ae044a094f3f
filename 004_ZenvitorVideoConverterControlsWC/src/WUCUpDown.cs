/*
 * A generic numeric spin box: a text box with two image buttons whose typed, clicked, held or
 * scrolled input ends up in the Value property. Every path parses or computes a new TValue, passes
 * it through Truncate and assigns Value. The setter bounds it by MinValue and MaxValue, raises
 * PropertyChanged and ValueChanged on a real change, and rewrites Text unless the user is typing.
 * The child controls are built in OnCreateControl, so Orientation, CornerRadius and the arrow
 * images must be set before the control is created. A UI-thread timer repeats steps while a button
 * is held.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq.Expressions;
using System.Timers;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.SystemEx;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Stepping uses dynamic arithmetic, so TValue needs a runtime + and * operator with int, and
    /// the result must convert back through Convert.ChangeType. A result outside TValue's range
    /// makes that conversion throw OverflowException before the range check runs.
    /// </summary>
    [CLSCompliant(false)]
    public class WUCUpDown<TValue> : UserControl, System.ComponentModel.INotifyPropertyChanged where TValue : struct, IComparable, IComparable<TValue>, IConvertible, IEquatable<TValue>, IFormattable
    {
        private readonly PointF _scale;
        private readonly System.ComponentModel.IContainer _components;

        /// <summary>
        /// Counts 100 ms timer ticks since a button was pressed; it picks the acceleration tier and
        /// is reset to 0 on mouse up.
        /// </summary>
        private long _tag;

        private TValue _value;
        /// <summary>
        /// Signed increment for the current press, either +Increment or -Increment, reused by every
        /// timer tick until the next press.
        /// </summary>
        private TValue _step;

        private volatile bool _readOnly;
        /// <summary>
        /// True while the text box has focus, so the Value setter leaves the text being typed
        /// alone.
        /// </summary>
        private volatile bool _editing;

        public event EventHandler<DataEventArgs<TValue>> ValueChanged;
        protected readonly ToolTip ToolTip;

        public TValue Value
        {
            get { return _value; }
            set
            {
                // MathExt.EnsureRange gets MinValue and MaxValue as bounds, so the change test
                // compares the bounded value and not the raw input.
                var panelValue = MathExt.EnsureRange(value, MinValue, MaxValue);
                if (!_value.Equals(panelValue))
                {
                    SetValue(panelValue);
                    OnPropertyChanged(() => Value);
                    var handler = ValueChanged;
                    if (handler != null)
                    {
                        handler(this, new DataEventArgs<TValue>(Value));
                    }
                }
                // Text is rewritten even when the value did not change. After a typed out-of-range
                // entry, for example 250 with MaxValue 100, the box shows the formatted bounded
                // value once focus has left.
                if (!_editing)
                {
                    Text = Format(Value);
                }
            }
        }

        /// <summary>
        /// Override point for subclasses that must keep extra state in step with the stored value;
        /// both setters go through it.
        /// </summary>
        protected virtual void SetValue(TValue val)
        {
            _value = val;
        }

        public TValue MaxValue { get; set; }
        public TValue MinValue { get; set; }

        public TValue Increment { get; set; }

        /// <summary>
        /// Same bounding and text refresh as the Value setter, but neither PropertyChanged nor
        /// ValueChanged is raised.
        /// </summary>
        public void SetValueNoChanged(TValue value)
        {
            var panelValue = MathExt.EnsureRange(value, MinValue, MaxValue);
            if (!_value.Equals(panelValue))
            {
                SetValue(panelValue);
            }
            if (!_editing)
            {
                Text = Format(Value);
            }
        }

        /// <summary>
        /// Step the value by Increment (small) or ten Increments (large), as the arrow keys do.
        /// </summary>
        public void IncreaseSmall() { StepBy(1); }

        public void IncreaseLarge() { StepBy(10); }

        public void DecreaseSmall() { StepBy(-1); }

        public void DecreaseLarge() { StepBy(-10); }

        /// <summary>
        /// Example with int: Value 5, Increment 2, count 10 gives 25, then Truncate, then the
        /// setter bounds it to at most MaxValue. The dynamic sum may widen, for example byte + int
        /// gives int, so it is converted back to TValue first.
        /// </summary>
        private void StepBy(int count)
        {
            dynamic s = Increment;
            dynamic v = Value;
            Value = Truncate((TValue)Convert.ChangeType(v + s * count, typeof(TValue), CultureInfo.InvariantCulture));
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                // The text box ReadOnly is bound to this property. The key and validation handlers
                // skip read-only text boxes, so ReadOnly stops typed input from changing Value.
                _readOnly = value;
                OnPropertyChanged(() => ReadOnly);
            }
        }
        /// <summary>
        /// Only read when OnCreateControl builds the layout; changing it afterwards has no effect
        /// on the existing children.
        /// </summary>
        public Orientation Orientation { get; protected set; }

        protected readonly WImageTextBox TextBoxContent;

        /// <summary>
        /// When true, every keystroke that changes the text is parsed into Value. Otherwise text
        /// reaches Value only on Enter or validation.
        /// </summary>
        public bool SetValueOnTextChanged { get; protected set; }

        public Color NormalBackColor { get; set; }

        public Color DownBackColor { get; set; }

        public Color HoverBackColor { get; set; }

        public Color DisableBackColor { get; set; }

        public Color BorderColor { get; set; }

        public ArcRadiusF CornerRadius { get; set; }

        public Image ImageArrowUp { get; set; }

        public Image ImageArrowDown { get; set; }

        protected override Size DefaultSize
        {
            get { return new Size(160, 25); }
        }

        protected override bool ShowFocusCues
        {
            get { return false; }
        }

        public WUCUpDown(PointF scale = default(PointF))
        {
            // A zero or empty scale would collapse the scaled column widths and margins to
            // nothing, so it falls back to 1,1.
            if ((scale == default(PointF)) || scale.IsEmpty)
            {
                scale = new PointF(1, 1);
            }
            _scale = scale;

            Orientation = Orientation.Vertical;

            BorderColor = Color.FromArgb(62, 72, 85);
            DisableBackColor = Color.FromArgb(78, 90, 108);
            NormalBackColor = Color.FromArgb(78, 90, 108);
            HoverBackColor = Color.FromArgb(28, 163, 233);
            DownBackColor = Color.FromArgb(23, 134, 191);
            BackColor = Color.FromArgb(78, 90, 108);
            ForeColor = Color.FromArgb(205, 207, 210);

            // Value is assigned before MinValue and MaxValue, while both bounds are still default
            // zero. Zero fits that range, and the setter also writes the initial Text.
            Increment = (TValue)Convert.ChangeType(1, typeof(TValue), CultureInfo.InvariantCulture);
            Value = (TValue)Convert.ChangeType(0, typeof(TValue), CultureInfo.InvariantCulture);
            MinValue = (TValue)Convert.ChangeType(0, typeof(TValue), CultureInfo.InvariantCulture);
            MaxValue = (TValue)Convert.ChangeType(100, typeof(TValue), CultureInfo.InvariantCulture);

            _components = new System.ComponentModel.Container();
            ToolTip = new ToolTip(_components) { ShowAlways = true };

            Font = GlobalFonts.Font12;

            DoubleBuffered = ResizeRedraw = true;

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);

            Margin = Padding = Padding.Empty;

            TextBoxContent = new WImageTextBox();
            // Load refreshes the text once more, because Format may be overridden and the bound
            // text box exists by then.
            Load += (sender, args) =>
            {
                Text = Format(Value);
            };
        }

        protected override void OnCreateControl()
        {
            SuspendLayout();

            var panel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                CornerRadius = CornerRadius,
                BorderSides = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right
            };
            panel.AddDataBinding(control => control.BorderColor, this, control => control.BorderColor, false);

            // Vertical: a 2x2 grid whose wide column holds the text area across both rows, and a
            // narrow 20-pixel (scaled) column that stacks the up and down buttons.
            if (Orientation == Orientation.Vertical)
            {
                panel.RowCount = 2;
                panel.ColumnCount = 2;
                panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20 * _scale.X));
            }
            else
            {
                // Horizontal: three columns with 22-pixel (scaled) buttons at each end and the
                // text area filling the middle.
                panel.ColumnCount = 3;
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22 * _scale.X));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22 * _scale.X));
            }
            Controls.Add(panel);

            TextBoxContent.Dock = DockStyle.Fill;
            TextBoxContent.Margin = new Padding(2, 1, 2, 1).ScaleBy(_scale);
            TextBoxContent.BorderStyle = BorderStyle.None;
            TextBoxContent.TextAlign = Orientation == Orientation.Vertical
                ? HorizontalAlignment.Left : HorizontalAlignment.Center;
            TextBoxContent.AutoSize = true;
            TextBoxContent.KeyPress += (sender, args) =>
            {
                var textBox = sender as TextBox;
                if ((textBox != null) && !textBox.ReadOnly)
                {
                    var key = args.KeyChar;
                    // Enter commits the typed text at once and is marked handled, so the text box
                    // does not act on it further.
                    if ((key == '\r') || (key == '\n'))
                    {
                        Value = Truncate(Parse(textBox.Text));
                        args.Handled = true;
                    }
                    else
                    {
                        // Keys rejected by KeyPressCanUse are marked handled, so they never reach
                        // the text.
                        args.Handled = !KeyPressCanUse(args.KeyChar);
                    }
                }
            };
            // Enter and Leave bracket the editing period. Leave fires before Validated, so the
            // Validated commit sees _editing false and reformats the text.
            TextBoxContent.Enter += (sender, args) =>
            {
                _editing = true;
            };
            TextBoxContent.Leave += (sender, args) =>
            {
                _editing = false;
            };
            TextBoxContent.Validated += (sender, args) =>
            {
                var textBox = sender as TextBox;
                if ((textBox != null) && !textBox.ReadOnly)
                {
                    try
                    {
                        // Parse already returns zero on a failed conversion, so this catch only
                        // absorbs exceptions from Truncate or the Value setter. An example is an
                        // override, or a ValueChanged handler, that throws.
                        Value = Truncate(Parse(textBox.Text));
                    }
                    catch
                    {
                    }
                }
            };
            TextBoxContent.TextChanged += (sender, args) =>
            {
                if (SetValueOnTextChanged)
                {
                    var textBox = sender as TextBox;
                    if ((textBox != null) && !textBox.ReadOnly)
                    {
                        try
                        {
                            Value = Truncate(Parse(textBox.Text));
                        }
                        catch
                        {
                        }
                    }
                }
            };
            TextBoxContent.AddDataBinding(textBox => textBox.BackColor, this, control => control.BackColor, false);
            TextBoxContent.AddDataBinding(textBox => textBox.ForeColor, this, control => control.ForeColor, false);
            TextBoxContent.AddDataBinding(textBox => textBox.ReadOnly, this, control => control.ReadOnly, false);
            TextBoxContent.AddDataBinding(textBox => textBox.Font, this, control => control.Font, true);
            // Links the text box Text to this control's Text, which the Value setter and the Load
            // handler write to.
            TextBoxContent.AddDataBinding(textBox => textBox.Text, this, control => control.Text, true);

            var panelRegister = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                CornerRadius = new ArcRadiusF(CornerRadius.LeftTop, 0, CornerRadius.LeftBottom, 0),
                RowCount = 3
            };
            // The two percent rows share the spare height equally, so the auto-sized text box in
            // the middle row sits vertically centred.
            panelRegister.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelRegister.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panelRegister.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelRegister.AddDataBinding(control => control.BorderColor, this, control => control.BorderColor, false);
            panelRegister.Controls.Add(TextBoxContent, 0, 1);

            if (Orientation == Orientation.Vertical)
            {
                panel.Controls.Add(panelRegister, 0, 0);
                panel.SetRowSpan(panelRegister, 2);
            }
            else
            {
                panel.Controls.Add(panelRegister, 1, 0);
            }

            // SynchronizingObject marshals Elapsed onto this control's UI thread, so the handler
            // can safely set Value and Text.
            var timerUpDown = new System.Timers.Timer
            {
                Interval = 100,
                SynchronizingObject = this,
            };
            timerUpDown.Elapsed += (sender, args) =>
                {
                    _tag++;
                    dynamic p = _step;
                    dynamic v = Value;
                    // Acceleration by ticks held: ticks 1 to 4 (the first 400 ms) do nothing,
                    // ticks 5 to 24 add one step, 25 to 44 add 5 steps, 45 to 64 add 20 and later
                    // ticks add 100. Holding for 3 s (30 ticks) moves 5 steps per tick.
                    if (_tag > 64)
                    {
                        Value = Truncate((TValue)Convert.ChangeType(v + p * 100, typeof(TValue), CultureInfo.InvariantCulture));
                    }
                    else if (_tag > 44)
                    {
                        Value = Truncate((TValue)Convert.ChangeType(v + p * 20, typeof(TValue), CultureInfo.InvariantCulture));
                    }
                    else if (_tag > 24)
                    {
                        Value = Truncate((TValue)Convert.ChangeType(v + p * 5, typeof(TValue), CultureInfo.InvariantCulture));
                    }
                    else if (_tag > 4)
                    {
                        Value = Truncate((TValue)Convert.ChangeType(v + p, typeof(TValue), CultureInfo.InvariantCulture));
                    }
                };
            // Sets the direction in _step and applies one step at once, so a short click moves
            // exactly one Increment before the timer's first effective tick.
            var indexValue = new Action<bool>(positive =>
                {
                    dynamic s = Increment;
                    _step = s * (positive ? 1 : -1);
                    dynamic p = _step;
                    dynamic v = Value;
                    Value = Truncate((TValue)Convert.ChangeType(v + p, typeof(TValue), CultureInfo.InvariantCulture));
                });

            var imageUpDown = new WImageButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = Orientation == Orientation.Vertical
                    ? new Padding(0, 1, 1, 0) : new Padding(0, 1, 1, 1),
                CornerRadius = new ArcRadiusF(0, CornerRadius.RightTop, 0, 0),
                NormalImage = ImageArrowUp ?? (Orientation == Orientation.Vertical
                    ? Images.arrow_up : Images.edit_adjust_addtime_normal),
                HoverImage = ImageArrowUp ?? (Orientation == Orientation.Vertical
                    ? Images.arrow_up : Images.edit_adjust_addtime_hover),
                DownImage = ImageArrowUp ?? (Orientation == Orientation.Vertical
                    ? Images.arrow_up : Images.edit_adjust_addtime_hover),
                BorderSides = AnchorStyles.Left,
                ImageAlign = ContentAlignment.MiddleCenter
            };
            imageUpDown.AddDataBinding(control => control.DisableBackColor, this, control => control.DisableBackColor, false);
            imageUpDown.AddDataBinding(control => control.NormalBackColor, this, control => control.NormalBackColor, false);
            imageUpDown.AddDataBinding(control => control.HoverBackColor, this, control => control.HoverBackColor, false);
            imageUpDown.AddDataBinding(control => control.DownBackColor, this, control => control.DownBackColor, false);
            imageUpDown.AddDataBinding(control => control.BorderColor, this, control => control.BorderColor, false);
            imageUpDown.MouseDown += (sender, args) =>
                {
                    // The press steps immediately, then the timer takes over for repeats while the
                    // button stays down.
                    indexValue(true);
                    timerUpDown.Start();
                };
            imageUpDown.MouseUp += (sender, args) =>
            {
                // Stopping and resetting _tag here makes the next press start again in the slow
                // tier.
                timerUpDown.Stop();
                _tag = 0;
            };

            var imageDownUp = new WImageButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                Margin = Orientation == Orientation.Vertical
                    ? new Padding(0, 0, 1, 1) : new Padding(1, 1, 0, 1),
                CornerRadius = new ArcRadiusF(0, 0, 0, CornerRadius.RightBottom),
                NormalImage = ImageArrowDown ?? (Orientation == Orientation.Vertical
                    ? Images.arrow_down : Images.edit_adjust_delaytime_normal),
                HoverImage = ImageArrowDown ?? (Orientation == Orientation.Vertical
                    ? Images.arrow_down : Images.edit_adjust_delaytime_hover),
                DownImage = ImageArrowDown ?? (Orientation == Orientation.Vertical
                    ? Images.arrow_down : Images.edit_adjust_delaytime_hover),
                BorderSides = Orientation == Orientation.Vertical ? AnchorStyles.Top | AnchorStyles.Left : AnchorStyles.Right,
                ImageAlign = ContentAlignment.MiddleCenter
            };
            imageDownUp.MouseDown += (sender, args) =>
            {
                indexValue(false);
                timerUpDown.Start();
            };
            imageDownUp.AddDataBinding(control => control.DisableBackColor, this, control => control.DisableBackColor, false);
            imageDownUp.AddDataBinding(control => control.NormalBackColor, this, control => control.NormalBackColor, false);
            imageDownUp.AddDataBinding(control => control.HoverBackColor, this, control => control.HoverBackColor, false);
            imageDownUp.AddDataBinding(control => control.DownBackColor, this, control => control.DownBackColor, false);
            imageDownUp.AddDataBinding(control => control.BorderColor, this, control => control.BorderColor, false);
            imageDownUp.MouseUp += (sender, args) =>
            {
                timerUpDown.Stop();
                _tag = 0;
            };

            // In horizontal layout the down button sits in the left column and the up button in
            // the right.
            if (Orientation == Orientation.Vertical)
            {
                panel.Controls.Add(imageUpDown, 1, 0);
                panel.Controls.Add(imageDownUp, 1, 1);
            }
            else
            {
                panel.Controls.Add(imageUpDown, 2, 0);
                panel.Controls.Add(imageDownUp, 0, 0);
            }

            TextBoxContent.MouseWheel += (sender, args) =>
            {
                // Each wheel notch event moves one Increment and does not start the timer. A Delta
                // of zero counts as downward.
                indexValue(args.Delta > 0);
            };

            ResumeLayout();

            base.OnCreateControl();
        }

        /// <summary>
        /// Uses the invariant culture, so the text always uses '.' as the decimal separator
        /// whatever the UI culture is.
        /// </summary>
        protected virtual string Format(TValue value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Any failure in Eval or in the conversion yields zero, so invalid or empty text commits
        /// as zero, which is then bounded by MinValue and MaxValue.
        /// </summary>
        protected virtual TValue Parse(string text)
        {
            try
            {
                return (TValue)Convert.ChangeType(text.Eval(), typeof(TValue), CultureInfo.InvariantCulture);
            }
            catch
            {
                return (TValue)Convert.ChangeType(0, typeof(TValue), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Identity in this class. Subclasses can override it to round or snap each value coming
        /// from typing, arrows, timer or wheel before range bounding.
        /// </summary>
        protected virtual TValue Truncate(TValue value)
        {
            return value;
        }

        /// <summary>
        /// Allows only backspace, minus and ASCII digits. Decimal points, spaces and other
        /// characters are suppressed, so fractional types need an override to accept typed
        /// fractions.
        /// </summary>
        protected virtual bool KeyPressCanUse(char keyChar)
        {
            switch (keyChar)
            {
                case '\b':
                case '-':
                    return true;
            }
            return keyChar.BetweenOrEqual('0', '9');
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the ToolTip, so disposing it releases the tooltip with the
            // control.
            if (disposing)
            {
                if (_components != null)
                    _components.Dispose();
            }
            base.Dispose(disposing);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Turns the property lambda into the property name string, so property renames stay in
        /// step with notifications.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(propertyExpression.ExtractPropertyName());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
