/*
 * Builds the option string for an FFmpeg drawtext filter from a text, font, colour, position and
 * optional slide motion. The property setters silently ignore out-of-range values and keep the
 * previous one. GetDrawText reads every setting, checks the time window and picks a move helper or
 * a fixed position. It then appends the escaped text. The four move helpers share _startTime, _x
 * and _y and each returns only the x and y part of the options.
 */
using System;
using System.Linq;
using System.Drawing;
using Zenvitor.Infrastructure.Utility;
using System.Globalization;

namespace Zenvitor.Media.FFMpeg
{
    [Serializable]
    public class VFDrawText
    {
        private string _text = null;
        private int _x = 0;
        private int _y = 0;
        private string _font = SystemFonts.DefaultFont.Name;
        private float _fontsize = 12;
        private DrawTextMoveType _movetype = DrawTextMoveType.none;
        private double _startTime = 0.0;
        private double _endTime = 0.0;
        private double _moveDuration = 2.0;
        /// <summary>
        /// Passed unchanged as fontcolor_expr; the FontColor setter does not check it.
        /// </summary>
        private string _fontColor = "ffffffff";

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public int X
        {
            get
            {
                return _x;
            }
            set
            {
                // Negative values are dropped and the old coordinate stays.
                if (value >= 0)
                {
                    _x = value;
                }
            }
        }

        public int Y
        {
            get
            {
                return _y;
            }
            set
            {
                if (value >= 0)
                {
                    _y = value;
                }
            }
        }

        public string Font
        {
            get
            {
                return _font;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _font = value;
                }
            }
        }

        public float FontSize
        {
            get
            {
                return _fontsize;
            }
            set
            {
                // Values of 1.0 or less are ignored, so the default 12 remains.
                if (value>1.0)
                {
                    _fontsize = value;
                }
            }
        }

        public DrawTextMoveType Movetype
        {
            get
            {
                return _movetype;
            }
            set
            {
                _movetype = value;
            }
        }

        public double StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                if (value >= 0)
                {
                    _startTime = value;
                }
            }
        }

        public double EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                // Zero is allowed, and GetDrawText does not compare a zero end time with
                // StartTime.
                if (value >= 0)
                {
                    _endTime = value;
                }
            }
        }

        public double MoveDuration
        {
            get
            {
                return _moveDuration;
            }
            set
            {
                // Must exceed 1; setting 0.5 leaves the default 2.0.
                if (value>1)
                {
                    _moveDuration = value;
                }
            }
        }

        public string FontColor
        {
            get
            {
                return _fontColor;
            }
            set
            {
                _fontColor = value;
            }
        }

        public string GetDrawText()
        {
            string tmp = null;
            // Null plus "text=" yields "text=", which is returned with no font or position.
            if (string.IsNullOrEmpty(_text))
            {
                tmp += "text=";
                return tmp;
            }
            // The slide lasts MoveDuration unless the shown window is shorter. For example, start
            // 3, end 4 and move 2 give min(1, 2) = 1. When end is not after start, the full
            // MoveDuration is used.
            double tmpduration = _moveDuration;
            if (_endTime > _startTime)
            {
                tmpduration = Math.Min(_endTime - _startTime, _moveDuration);
            }
            // A positive end time before the start time, or a non-positive duration, is logged and
            // yields null, so callers must handle null.
            if ((CommonClass.CompareDouble(_endTime, 0.0) > 0 && CommonClass.CompareDouble(_endTime, _startTime) < 0) || CommonClass.CompareDouble(tmpduration, 0.0) <= 0)
            {
                Log.E(string.Format("drawtext time error:endtime={0},starttime={1},moveduration={2}", _endTime, _startTime, _moveDuration));
                return null;
            }
            string tmpmove = null;
            switch (_movetype)
            {
                case DrawTextMoveType.left:
                    tmpmove = LeftMove(tmpduration);
                    break;
                case DrawTextMoveType.right:
                    tmpmove = RightMove(tmpduration);
                    break;
                case DrawTextMoveType.up:
                    tmpmove = UpMove(tmpduration);
                    break;
                case DrawTextMoveType.down:
                    tmpmove = DownMove(tmpduration);
                    break;
                default:
                    // Also used for none: the text stays at X, Y.
                    tmpmove = string.Format("x={0}:y={1}", _x, _y);
                    break;
            }
            // Backslashes are doubled first, then each quote becomes quote, backslash, quote,
            // quote, which closes the quoted text and reopens it. Reversing the order would double
            // the backslashes added for quotes. Font and colour are not escaped.
            tmp += string.Format(CultureInfo.InvariantCulture, "font={0}:fontsize={1}:fontcolor_expr={2}:{3}:text='{4}'", _font, _fontsize, _fontColor, tmpmove, _text.Replace("\\", "\\\\").Replace("'", "'\\''"));
            return tmp;
        }

        private string LeftMove(double duration)
        {
            // x starts at the frame width w at StartTime and drops by w/duration per second. Once
            // it is no longer above 0, x snaps to X. With w=1280, duration 2 and start 3: at t=4,
            // x=640; at t=5 it reaches 0 and becomes X. The commas are escaped as \, for the
            // filtergraph.
            string tmpstr = string.Format(CultureInfo.InvariantCulture, "x=if(gt(w-w/{0}*(t-{1})\\,0)\\,w-w/{0}*(t-{1})\\,{2}):y={3}",
                duration,
                _startTime,
                _x,
                _y);
            return tmpstr;
        }

        private string RightMove(double duration)
        {
            // x grows from 0 at StartTime to w over the duration, then switches to X. Before
            // StartTime it is negative.
            string tmpstr = string.Format(CultureInfo.InvariantCulture, "x=if(gt(w/{0}*(t-{1})\\,w)\\,{2}\\,w/{0}*(t-{1})):y={3}",
                duration,
                _startTime,
                _x,
                _y);
            return tmpstr;
        }

        private string DownMove(double duration)
        {
            // y grows from 0 to the frame height h, then switches to Y; x stays at X.
            string tmpstr = string.Format(CultureInfo.InvariantCulture, "x={2}:y=if(gt(h/{0}*(t-{1})\\,h)\\,{3}\\,h/{0}*(t-{1}))",
                duration,
                _startTime,
                _x,
                _y);
            return tmpstr;
        }

        private string UpMove(double duration)
        {
            // y falls from h to 0 over the duration, then switches to Y.
            string tmpstr = string.Format(CultureInfo.InvariantCulture, "x={2}:y=if(gt(h-h/{0}*(t-{1})\\,0)\\,h-h/{0}*(t-{1})\\,{3})",
                duration,
                _startTime,
                _x,
                _y);
            return tmpstr;
        }

    }
}
